/*
 * Base for upgraders that report progress, coded messages and log text to subscribers through
 * three events, each raised with a null sender.
 */
using System;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Event;

namespace Calrebex.BurnCollection.Upgrade
{
    /// <summary>
    /// 升级器基类
    /// </summary>
    public class UpgradeBase
    {
        #region Event

        public event ProgressEventHandler UpgradeProgressEvent;
        public event MessageEventHandler UpgradeMessageEvent;
        public event LogEventHandler UpgradeLogEvent;

        /// <summary>
        /// One args object per event is reused and overwritten on every send, so a handler that
        /// keeps the reference will see later values.
        /// </summary>
        protected ProgressEventArgs progressArgs = new ProgressEventArgs();
        protected MessageEventArgs messageArgs = new MessageEventArgs();
        protected LogEventArgs logArgs = new LogEventArgs();

        protected void SendUpgradeProgress(int progress)
        {
            progressArgs.Progress = progress;
            UpgradeProgressEvent?.Invoke(null, progressArgs);
        }

        protected void SendUpgradeMessage(int code)
        {
            messageArgs.Code = code;
            messageArgs.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(code);
            UpgradeMessageEvent?.Invoke(null, messageArgs);
        }

        protected void SendUpgradeLog(string logData)
        {
            if (UpgradeLogEvent == null)
            {
                return;
            }

            logArgs.LogData = logData;
            // This is dispatched asynchronously with BeginInvoke, so SendUpgradeLog returns
            // without waiting. The null check above is needed because calling BeginInvoke on a
            // null event field would throw.
            UpgradeLogEvent.BeginInvoke(null, logArgs, null, null);
        }

        #endregion
    }
}
