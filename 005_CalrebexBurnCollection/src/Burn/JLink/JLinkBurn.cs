/*
 * Flashes a firmware image through the J-Link tool, logging each line the tool prints and turning
 * the line count into progress. Subclasses that erase first set the protected progress field
 * before calling CallBurnTool, which then reports the flash stage above that starting point; the
 * base BurnFirmware starts it at zero. A successful result needs a DONE line with no ERROR line
 * before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Diagnostics;

using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.JLink
{
    public class JLinkBurn : SpecifiedBurnBase
    {
        /// <summary>
        /// Expected tool output lines per KiB of firmware, used to estimate how many lines a full
        /// flash prints.
        /// </summary>
        private static float every = 0.2f;
        /// <summary>
        /// Starting percentage for the flash stage; CallBurnTool sends it up front only when it is
        /// above zero.
        /// </summary>
        protected int progress;

        public override bool BurnFirmware(string sn, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            var toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.JLinkTool);
            if (!IsInputParasCorrect(sn, toolPath, firmwareList, out retMsg))
            {
                return false;
            }

            progress = 0;
            return CallBurnTool(sn, firmwareList, toolPath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string sn, IList<FirmwareInfoModel> firmwareList)
        {
            bool res = BurnFirmware(sn, firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(res, retMsg);
        }

        protected bool CallBurnTool(string sn, IList<FirmwareInfoModel> firmwareList, string toolPath, out BurnResultModel retMsg)
        {
            if (progress > 0)
            {
                SendBurnProgress(progress);
            }

            //计算此次使用的烧录总数
            int totalNum = (int)(every * new FileInfo(firmwareList[0].FilePath).Length / 1024);

            int count = 0;
            int burnProgress = 0;
            bool result = false;
            errMsg = "";
            SendBurnMessage(CommonCode.StartBurn);
            var burnProcess = new Process()
            {
                StartInfo =
                {
                    FileName = toolPath,
                    Arguments = $"flash \"{firmwareList[0].FilePath}\" --device \"EFR32\" --masserase  --serialno {sn}",
                    WorkingDirectory = Path.GetDirectoryName(toolPath),
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                }
            };
            burnProcess.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    return;
                }

                SendBurnLog(e.Data);
                // Each output line counts as one step; e.g. the 50th of 100 expected lines gives
                // 50.
                int burnProgressTemp = (int)(((float)(++count) / (float)totalNum) * 100);

                // Progress is sent only when the integer percentage changes and stays below 100,
                // which is reserved for after a confirmed DONE.
                if (burnProgress != burnProgressTemp && burnProgressTemp < 100)  //100% 以 DONE 为准
                {
                    burnProgress = burnProgressTemp;
                    //实际进度后再加上前几种情况的总进度
                    SendBurnProgress(progress + (burnProgress * (100 - progress) / 100));
                }

                // An ERROR line records the detail; a DONE line marks success only if no ERROR was
                // recorded before it.
                if (e.Data.Contains("ERROR"))
                {
                    errMsg = e.Data;
                }
                else if (e.Data.Contains("DONE") && string.IsNullOrEmpty(errMsg))
                {
                    //下载成功时，进度要跑到结束
                    result = true;
                }
            };
            burnProcess.Start();
            burnProcess.BeginOutputReadLine();
            burnProcess.BeginErrorReadLine();
            // The handler runs on reader threads, so the method waits for the tool to exit before
            // reading result and errMsg.
            burnProcess.WaitForExit();
            burnProcess.Close();

            retMsg = new BurnResultModel { Code = result ? CommonCode.BurnedSuccessfully : CommonCode.BurningFailed };
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            retMsg.MessageDetail = errMsg;
            // On success a short pause precedes the final 100, so completion is the last progress
            // value sent.
            if (result)
            {
                Thread.Sleep(300);
                SendBurnProgress(100);
            }

            return result;
        }
    }
}
