/*
 * Runs the same erase-then-flash sequence as the EFR32 burner, with the page erase of the
 * user-data region naming the efr32mg21 device. The erase goes through cmd.exe and its whole
 * standard output is scanned for ERROR or DONE. Only a DONE result lets flashing start, and the
 * flash progress is then reported from 20 upward by the inherited CallBurnTool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;

using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.JLink
{
    public class Efr32mg21Burn : JLinkBurn
    {
        public override bool BurnFirmware(string sn, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            progress = 0;
            string toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.JLinkTool);
            if (!IsInputParasCorrect(sn, toolPath, firmwareList, out retMsg))
            {
                return false;
            }

            // Erase failure ends the burn with EraseFailed; the detail is the erase output or the
            // serial-number message set in ExecErase.
            if (!ExecErase(sn, firmwareList, toolPath))
            {
                retMsg = new BurnResultModel { Code = CommonCode.EraseFailed, MessageDetail = errMsg };
                retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
                return false;
            }

            // Marks the erase share of the bar, so CallBurnTool maps its 0–100 flash progress onto
            // 20–100.
            progress = 20;
            return CallBurnTool(sn, firmwareList, toolPath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string sn, IList<FirmwareInfoModel> firmwareList)
        {
            bool res = BurnFirmware(sn, firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(res, retMsg);
        }

        private bool ExecErase(string sn, IList<FirmwareInfoModel> firmwareList, string toolPath)
        {
            bool result = false;
            SendBurnMessage(CommonCode.StartErase);

            // The serial number becomes part of a shell command, so anything but letters and
            // digits is refused before the command is built.
            if (!Regex.IsMatch(sn, "^[0-9A-Za-z]+$"))
            {
                errMsg = "Invalid serial number: " + sn;
                return false;
            }

            // "&exit" closes cmd.exe after the tool returns; without it ReadToEnd would wait on an
            // open shell.
            string command = "\"" + toolPath + "\"" + " device pageerase --region @userdata -d efr32mg21 --serialno " + sn + " &exit";
            var p = new Process
            {
                StartInfo =
                {
                    FileName = "cmd.exe",
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    RedirectStandardOutput = true
                }
            };
            p.Start();
            p.BeginErrorReadLine();
            p.StandardInput.WriteLine(command);
            p.StandardInput.AutoFlush = true;
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            // An ERROR anywhere wins over DONE, and output with neither word yields false.
            if (output.Contains("ERROR"))
            {
                errMsg = output;
            }
            else if (output.Contains("DONE"))
            {
                // A short pause follows a successful erase before the flash step starts.
                Thread.Sleep(300);
                result = true;
            }
            return result;
        }
    }
}
