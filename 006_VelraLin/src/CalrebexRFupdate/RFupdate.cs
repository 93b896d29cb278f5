/*
 * Updates plugin packages from the cloud in two steps. CheckVertion reads the plugin record JSON,
 * asks the cloud for a newer version of each selected package and stores the record path.
 * UpdateTask then downloads each returned file, extracts it into every plugin folder of that
 * package under the working directory, and saves the new version to the same record. UpdateTask
 * reads the path stored by CheckVertion, so CheckVertion has to run first on the same instance.
 * Download turns the cloud client's callback-based download into a blocking call.
 */
namespace CalrebexRFupdate
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Threading;

    using Newtonsoft.Json;

    using CalrebexCloudIfLib;

    /// <summary>
    /// 射频插件升级：按插件记录向云端查询新版本，下载并解压到插件文件夹（相对于工作目录）
    /// </summary>
    public class RFupdate
    {
        /// <summary>
        /// 最近一次检查的插件记录文件
        /// </summary>
        private string plugJsonPath;

        /// <summary>
        /// 下载 Itest 自定义芯片平台文件，存为 工作目录\name.xml
        /// </summary>
        public void DownloadItestCustomPackage(string name)
        {
            // An empty version asks for whatever the cloud offers under this name; only the first
            // file of the answer is saved.
            var rsp = CalrebexCloudIf.SoftwareVerUpgrade(new SoftwareVerUpgradeReqParas { name = name, version = "" });
            if (rsp == null || !rsp.success || rsp.result == null || rsp.result.fileList == null || rsp.result.fileList.Count == 0)
            {
                Console.WriteLine("ItestCustomPackage " + name + " not downloaded: " + rsp?.errorMsg);
                return;
            }

            this.Download(rsp.result.fileList[0], Path.Combine(Environment.CurrentDirectory, name + ".xml"));
        }

        /// <summary>
        /// 查询记录中各插件（caption 为空时全部，否则名称或描述为 caption 的）的新版本，返回有新版本的应答
        /// </summary>
        public List<SoftwareVerUpgradeRspParas> CheckVertion(string pluginJsonPath, string caption)
        {
            this.plugJsonPath = pluginJsonPath;
            var list = new List<SoftwareVerUpgradeRspParas>();
            foreach (var plug in JsonConvert.DeserializeObject<List<PlugModelsingle>>(File.ReadAllText(pluginJsonPath)))
            {
                // An empty caption selects every package. Otherwise a package matches by Name or
                // by VersionDescription, so one caption can select several packages.
                if (caption != "" && plug.Name != caption && plug.VersionDescription != caption)
                {
                    continue;
                }

                // 已是最新版本时 result 为 null
                var rsp = CalrebexCloudIf.SoftwareVerUpgrade(new SoftwareVerUpgradeReqParas { name = plug.Name, version = plug.Version });
                if (rsp != null && rsp.success && rsp.result != null)
                {
                    list.Add(rsp);
                }
            }

            return list;
        }

        /// <summary>
        /// 下载各新版本包，解压到该插件的文件夹，并更新插件记录中的版本
        /// </summary>
        public void UpdateTask(List<SoftwareVerUpgradeRspParas> list)
        {
            // The record is reloaded here rather than kept from CheckVertion. A response whose
            // package name is no longer in it is skipped.
            var plugs = JsonConvert.DeserializeObject<List<PlugModelsingle>>(File.ReadAllText(this.plugJsonPath));
            foreach (var rsp in list)
            {
                var plug = plugs.Find(p => p.Name == rsp.result.name);
                if (plug == null)
                {
                    continue;
                }

                var done = true;
                foreach (var file in rsp.result.fileList)
                {
                    // The GUID prefix keeps temporary file names apart even when two packages ship
                    // files with the same name.
                    var package = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_" + file.name);
                    // A failed file marks the package unfinished, but its remaining files are
                    // still tried. The version is saved only when every file succeeded.
                    if (!this.Download(file, package))
                    {
                        done = false;
                        continue;
                    }

                    foreach (var info in plug.PlugInfos)
                    {
                        // Each file is extracted into every folder listed for the package,
                        // overwriting existing files. Trim removes leading and trailing slashes so
                        // Path.Combine does not treat a backslash-led folder as rooted and drop
                        // the working directory.
                        ZipFile.ExtractToDirectory(package, Path.Combine(Environment.CurrentDirectory, info.Path.Trim('\\', '/')), true);
                    }

                    // The temporary file is removed only after all extractions of it have run.
                    File.Delete(package);
                }

                if (!done)
                {
                    Console.WriteLine(plug.Name + " " + rsp.result.version + " not downloaded");
                    continue;
                }

                plug.Version = rsp.result.version;
                plug.PlugInfos.ForEach(p => p.Version = rsp.result.version);
                // The whole list is rewritten after each updated package, so earlier successes
                // stay recorded even if a later package fails.
                File.WriteAllText(this.plugJsonPath, JsonConvert.SerializeObject(plugs));
            }
        }

        /// <summary>
        /// 下载一个文件（云端接口校验大小与 MD5），等待完成
        /// </summary>
        private bool Download(SoftwareVerUpgradeRspParas.SoftwareFile file, string destination)
        {
            var ok = false;
            using (var finished = new ManualResetEventSlim())
            {
                // Completion is reported through workComplete. Success needs both no Error and a
                // true Result, and the event is set either way.
                new CalrebexCloudIf().DownloadFile(new DownloadFileReqParas
                {
                    url = file.url,
                    md5 = file.md5,
                    fileSize = file.size,
                    DestinationFile = destination,
                    workComplete = (s, e) => { ok = e.Error == null && (bool)e.Result; finished.Set(); }
                });
                // Blocks the calling thread until the callback has set the event, which makes ok
                // final before it is read.
                finished.Wait();
            }

            return ok;
        }
    }
}
