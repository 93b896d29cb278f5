/*
 * Sends a log report over SMTP with settings read from App.config on every call. The outcome is
 * shown through Function.BroadcastNoticeError, with an error notice or an info icon, and also
 * returned as a bool.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Mail;

namespace EvriVan.Help
{
    /// <summary>
    /// 日志上报：以邮件发出。第一项是正文（工单与Token），其余是要附上的日志文件。
    /// 邮件服务器与收发地址取 App.config 的 logReportSmtpHost、logReportSmtpPort、logReportFrom、logReportTo。
    /// </summary>
    public static class LogReportHelper
    {
        public static bool SendEmailNew(List<string> paths)
        {
            string host = ConfigurationManager.AppSettings["logReportSmtpHost"];
            string from = ConfigurationManager.AppSettings["logReportFrom"];
            string to = ConfigurationManager.AppSettings["logReportTo"];
            // Missing settings or an empty list fail before any connection is tried; only the
            // notice is shown and nothing is logged.
            if (string.IsNullOrEmpty(host) || string.IsNullOrEmpty(from) || string.IsNullOrEmpty(to) || paths == null || paths.Count == 0)
            {
                Function.BroadcastNoticeError(Function.GetThemeDictionarytostring("Lang_LogsReportFail"), "提示", 4);
                return false;
            }
            try
            {
                // A missing or unparsable port leaves port at 0, so the client below falls back to
                // port 25.
                int.TryParse(ConfigurationManager.AppSettings["logReportSmtpPort"], out int port);
                using (MailMessage mail = new MailMessage(from, to, "SYLEVEX Log " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), paths[0]))
                using (SmtpClient client = new SmtpClient(host, port > 0 ? port : 25))
                {
                    // Index 0 is the body text, so attachments start at 1; a path that cannot be
                    // opened throws, and the whole send is abandoned through the catch.
                    for (int i = 1; i < paths.Count; i++)
                    {
                        // 日志文件可能正被写，共享读一份拷贝附上
                        MemoryStream copy = new MemoryStream();
                        using (FileStream fs = new FileStream(paths[i], FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            fs.CopyTo(copy);
                        }
                        // The copy must be rewound, because after CopyTo the stream sits at its
                        // end and the attachment would read from there and come out empty.
                        copy.Position = 0;
                        mail.Attachments.Add(new Attachment(copy, Path.GetFileName(paths[i])));
                    }
                    client.Send(mail);
                }
                Function.BroadcastNoticeError(Function.GetThemeDictionarytostring("Lang_LogsReportSuccess"), "提示", 4, Panuon.UI.Silver.MessageBoxIcon.Info);
                return true;
            }
            catch (Exception ex)
            {
                Log.Log.SetInfo("LogsReport：" + ex.Message);
                Function.BroadcastNoticeError(Function.GetThemeDictionarytostring("Lang_LogsReportFail") + " " + ex.Message, "提示", 4);
                return false;
            }
        }
    }
}
