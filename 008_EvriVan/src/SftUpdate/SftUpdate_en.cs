/*
 * ShowDialog asks the cloud for a newer version, asks the user to confirm, then downloads every
 * listed file in turn while a modal progress window is open. Install afterwards starts the first
 * downloaded installer. Results are kept in fields and read back through GetDownloadResult and
 * GetInstallResult, so ShowDialog must run before Install.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using CalrebexCloudIfLib;

namespace Calrebex.Module
{
    /// <summary>
    /// 软件升级：启动时向云端查询本软件（identity）是否有新于 version 的版本；有则弹窗询问，同意后下载到临时目录（校验大小与MD5），
    /// Install 启动下载的安装程序。没有新版本、云端不可达或不升级时 ShowDialog 直接返回，GetDownloadResult 为 false。
    /// </summary>
    public class SftUpdate_en : IDisposable
    {
        private readonly string version;
        private readonly string identity;
        private readonly string name;
        private readonly CalrebexCloudIf._LoginUrlType urlType;
        private readonly List<string> files = new List<string>();
        private bool downloadResult;
        private bool installResult;

        public SftUpdate_en(string version, string identity, string name, CalrebexCloudIf._LoginUrlType urlType)
        {
            this.version = version;
            this.identity = identity;
            this.name = name;
            this.urlType = urlType;
        }

        /// <summary>
        /// 查询新版本，有则询问并显示下载进度，下载完成或失败后返回
        /// </summary>
        public void ShowDialog()
        {
            CalrebexCloudIf.SetUrlSftVer(version, name, urlType);
            SoftwareVerUpgradeRspParas rsp = CalrebexCloudIf.SoftwareVerUpgrade(new SoftwareVerUpgradeReqParas { name = identity, version = version });
            // A missing part of the reply, or an empty file list, ends the check quietly and
            // leaves downloadResult unchanged.
            if (rsp == null || !rsp.success || rsp.result == null || rsp.result.fileList == null || rsp.result.fileList.Count == 0)
            {
                return;
            }
            if (MessageBox.Show(name + " " + rsp.result.version + "\n" + "发现新版本，是否升级？ / A new version is available. Update now?", name, MessageBoxButton.YesNo) != MessageBoxResult.Yes)
            {
                return;
            }
            // Files go to a folder per identity and version under the temp path; CreateDirectory
            // does nothing if that folder already exists.
            string dir = Path.Combine(Path.GetTempPath(), identity, rsp.result.version);
            Directory.CreateDirectory(dir);
            ProgressBar bar = new ProgressBar { Height = 20, Margin = new Thickness(12), Maximum = rsp.result.fileList.Count };
            Window window = new Window { Title = name + " " + rsp.result.version, Content = bar, Width = 400, SizeToContent = SizeToContent.Height, WindowStartupLocation = WindowStartupLocation.CenterScreen };
            int index = 0;
            // Set to true so the first call to next starts a download; each completion then
            // overwrites it with that file's outcome.
            downloadResult = true;
            Action next = null;
            // next starts one download and is called again from that download's completion
            // callback, so files download one at a time in list order. With three files, Loaded
            // starts file 0, and each completion records the path, advances index and the bar, and
            // calls next again. After the third file index is 3, so the window closes. If file 1
            // fails, the window closes with two paths recorded.
            next = () =>
            {
                if (!downloadResult || index >= rsp.result.fileList.Count)
                {
                    window.Close();
                    return;
                }
                SoftwareVerUpgradeRspParas.SoftwareFile file = rsp.result.fileList[index];
                string path = Path.Combine(dir, file.name);
                new CalrebexCloudIf().DownloadFile(new DownloadFileReqParas
                {
                    url = file.url,
                    md5 = file.md5,
                    fileSize = file.size,
                    DestinationFile = path,
                    workComplete = (s, e) =>
                    {
                        downloadResult = e.Error == null && e.Result is bool ok && ok;
                        files.Add(path);
                        index++;
                        bar.Value = index;
                        next();
                    }
                });
            };
            window.Loaded += (s, e) => next();
            // ShowDialog blocks until next closes the window, so this method returns only after
            // the download chain ends.
            window.ShowDialog();
        }

        public bool GetDownloadResult()
        {
            return downloadResult;
        }

        /// <summary>
        /// 启动下载的安装程序（第一个 .exe/.msi）
        /// </summary>
        public void Install()
        {
            string setup = files.Find(f => f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".msi", StringComparison.OrdinalIgnoreCase));
            try
            {
                // UseShellExecute lets the shell open .msi files, which cannot be run directly; a
                // null Process or a thrown exception both record failure.
                installResult = setup != null && Process.Start(new ProcessStartInfo(setup) { UseShellExecute = true }) != null;
            }
            catch (Exception)
            {
                installResult = false;
            }
        }

        public bool GetInstallResult()
        {
            return installResult;
        }

        public void Dispose()
        {
        }
    }
}
