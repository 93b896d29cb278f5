/*
 * Flashes an nRF5x image by running a separate tool with two quoted arguments, the tool's own
 * directory and the firmware path, and reads the tool's output asynchronously. Known stdout lines
 * move progress through fixed steps of 20, 50 and 80 and send stage messages. Any stderr line
 * marks the burn failed, and the first such line is mapped to a J-Link error code. The handlers
 * and CallBurnTool share the result, retCode, progress and errMsg fields, and CallBurnTool resets
 * them before each run.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.JLink
{
    public class Nrf5xBurn : SpecifiedBurnBase
    {
        /// <summary>
        /// Stays true unless a stderr line arrives during the run.
        /// </summary>
        private bool result = true;
        /// <summary>
        /// retCode -1 means no error has been classified yet; progress is the highest milestone
        /// sent so far.
        /// </summary>
        private int retCode = -1, progress = 0;

        public override bool BurnFirmware(string sn, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            string toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.Nrf5xTool);
            // A fixed non-empty value passes the serial-number check, so only the firmware list
            // and the tool path are validated here.
            if (!IsInputParasCorrect("000000", toolPath, firmwareList, out retMsg))
            {
                return false;
            }

            // Only the first firmware file is handed to the tool.
            return CallBurnTool(firmwareList[0].FilePath, toolPath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string sn, IList<FirmwareInfoModel> firmwareList)
        {
            bool res = BurnFirmware(sn, firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(res, retMsg);
        }

        private bool CallBurnTool(string firmPath, string toolPath, out BurnResultModel retMsg)
        {
            result = true;
            retCode = -1;
            errMsg = "";
            progress = 0;

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            p.StartInfo.FileName = toolPath;
            // Both paths are quoted so that paths with spaces each stay a single argument.
            p.StartInfo.Arguments = "\"" + System.IO.Path.GetDirectoryName(toolPath) + "\" " + "\"" + firmPath + "\"";
            p.StartInfo.WorkingDirectory = Path.GetDirectoryName(toolPath);
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardInput = true;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.RedirectStandardError = true;
            p.StartInfo.CreateNoWindow = true;

            p.OutputDataReceived += new System.Diagnostics.DataReceivedEventHandler(OutputDataReceived);
            p.ErrorDataReceived += new System.Diagnostics.DataReceivedEventHandler(ErrorDataReceived);

            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            p.WaitForExit();
            p.Close();

            // Progress jumps to 100 only when no stderr line was seen.
            if (result)
            {
                SendBurnProgress(100);
            }

            // On failure the code is the one classified from the first stderr line rather than a
            // generic failure code.
            retMsg = new BurnResultModel { Code = result ? CommonCode.BurnedSuccessfully : retCode };
            retMsg.MessageDetail = errMsg;
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            return result;
        }

        private void OutputDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (e.Data == null)
            {
                return;
            }

            SendBurnLog(e.Data);
            // Each milestone is guarded so a later or repeated line never moves the bar backwards;
            // e.g. after 50 has been sent, another "Run." line sends no 20.
            if (e.Data.Contains("Run."))
            {
                if (progress < 20)
                {
                    progress = 20;
                    SendBurnProgress(20);
                }
                SendBurnMessage(CommonCode.ResetDevice);
            }
            else if (e.Data.Contains("Erasing addresses 0x0 to 0x5FFFF") || e.Data.Contains("Erasing code and UICR flash areas"))
            {
                if (progress < 50)
                {
                    progress = 50;
                    SendBurnProgress(50);
                }
                SendBurnMessage(CommonCode.EraseSuccessfully);
            }
            else if (e.Data.Contains("Erasing page at address 0x1D000"))
            {
                SendBurnMessage(CommonCode.AfterBootStartUser);
            }
            else if (e.Data.Contains("Erasing page at address 0x29000"))
            {
                if (progress < 80)
                {
                    progress = 80;
                    SendBurnProgress(80);
                }
                SendBurnMessage(CommonCode.ResetDevice);
            }
        }

        private void ErrorDataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
        {
            if (e.Data == null)
            {
                return;
            }

            SendBurnLog(e.Data);
            // Only the first stderr line picks the code and detail; later lines are logged but
            // change nothing.
            if (retCode != -1)
            {
                return;
            }

            // Any stderr output fails the burn, whether or not it matches a known text.
            result = false;
            errMsg = e.Data;
            if (e.Data.Contains("The file specified could not be found"))
            {
                retCode = JLinkCode.NotFindFile;
            }
            else if (e.Data.Contains("There is no debugger connected to the PC"))
            {
                retCode = JLinkCode.NoDebugConnectPC;
            }
            else if (e.Data.Contains("JLinkARM DLL reported an error"))
            {
                retCode = JLinkCode.JLinkARMError;
            }
            else if (e.Data.Contains("Can not open file"))
            {
                retCode = JLinkCode.CanNotOpenFile;
            }
            else if (e.Data.Contains("No Swire Slave Device"))
            {
                retCode = JLinkCode.ConnectionInterrupted;
            }
            else
            {
                // Text matching none of the known messages still fails, with a generic code.
                retCode = JLinkCode.UnknownError;
            }
        }
    }
}
