/*
 * Programs an NXP K132 chip by running its tool with a fixed option string that erases a flash
 * region, writes the first firmware file and verifies it. The passed baud rate is not used, since
 * the command always carries "-P 1000000". CallBurnTool reads standard output line by line on the
 * calling thread, reports progress at 60, 80 and 100 from stage markers, and stops reading at the
 * first line that contains "Error". The burn counts as successful only once the verification line
 * has been seen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// NXP的 K132 芯片的下载工具 
    /// </summary>
    public class NxpBurn : SpecifiedBurnBase
    {
        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {           
            string toolFilePath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.NxpTool);
            if (!base.IsInputParasCorrect(portName, toolFilePath, firmwareList, out retMsg))
            {
                return false;
            }                             
            // For example, COM7 gives -Y -V 2 -P 1000000 -s COM7 -e FLASH: 647168@0 followed by -f
            // "<firmware path>" -v.
            String cmd = "-Y -V 2 -P 1000000 -s " + portName + " -e FLASH: 647168@0 " + 
                " -f \"" + firmwareList[0].FilePath + "\" -v";
           return CallBurnTool(cmd, toolFilePath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            BurnResultModel burnMsg;
            var ret=BurnFirmware(portName, baudRate,firmwareList, BurnBaseInfo.ToolRootDir,out burnMsg);
            return ReturnResult(ret, burnMsg);
        }



        /// <summary>
        /// 调用下载工具
        /// </summary>
        /// <returns></returns>
        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {           
            // No working directory is set, so the tool runs in the caller's current directory.
            var process = new System.Diagnostics.Process();
            process.StartInfo.FileName = toolPath;
            process.StartInfo.Arguments = cmd;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
            // Standard error is read asynchronously with no handler, so its output is drained and
            // thrown away while standard output is read on this thread.
            process.BeginErrorReadLine();
            bool success = false;
            // ReadLine blocks until the tool writes a line, so the loop ends only at end of stream
            // or on an error line.
            while (!process.StandardOutput.EndOfStream)
            {
                string newline = process.StandardOutput.ReadLine();  //每次读取一行
                if (newline == null)
                {                    
                    continue;
                }
                this.SendBurnLog(newline);
                // The error check comes before the stage markers; the error line is kept as the
                // detail text, and reading stops after a one-second pause.
                if (newline.Contains("Error"))
                {
                    errMsg = newline;
                    Thread.Sleep(1000);
                    break;
                }
                if (newline.Contains("Programming FLASH"))
                {
                    this.SendBurnProgress(60);
                    SendBurnMessage(CommonCode.StartErase);
                }
                else if (newline.Contains("Verifying FLASH"))
                {
                    this.SendBurnProgress(80);
                    SendBurnMessage(CommonCode.StartBurn);
                }
                else if (newline.Contains("Memory verified successfully"))
                {
                    this.SendBurnProgress(100);
                    success = true;
                }
            }
            process.Close();
            retMsg = new BurnResultModel()
            {
                Code = success ? CommonCode.BurnedSuccessfully : CommonCode.BurningFailed
            };
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            // MessageDetail takes errMsg, which this method sets from the error line that ended
            // the loop.
            retMsg.MessageDetail = errMsg;
            return success;
        }
    }
}
