/*
 * Burns one image by running a command-line tool once and reading its standard output.
 * BurnFirmware checks the input and builds the arguments from the first firmware entry.
 * CallBurnTool starts the tool, forwards progress lines and keeps any error line as detail. The
 * run counts as successful only when "[All Success]" appears in the output.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{

    public class TR6260Burn : SpecifiedBurnBase
    {

        /// <summary>
        /// 配置烧录参数值
        /// </summary>
        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            string toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.TR6260Tool);

            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
            {
                return false;
            }


            //参数拼接
            string cmd = $"-port {Regex.Replace(portName, @"[^0-9]+", "")} -baud {baudRate} -bin \"{firmwareList[0].FilePath}\"";

            // The arguments carry only the digits of the port name, e.g. COM12 becomes -port 12,
            // plus the first firmware entry's file.
            SendBurnMessage(CommonCode.StartBurn);
            return CallBurnTool(cmd, toolPath, out retMsg);
        }

        /// <summary>
        /// 重写父类的烧写方法
        /// </summary>
        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            bool result = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(result, retMsg);
        }



        /// <summary>
        /// 调用TR6260烧录工具
        /// </summary>
        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            // The handler fills these locals; the code starts as BurningFailed and only the
            // success marker changes it.
            int progress = 0;
            //收集结果信息
            BurnResultModel resultMsg = new BurnResultModel() { Code = CommonCode.BurningFailed };


            Process proc = new Process();
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = toolPath,
                Arguments = cmd,
                WorkingDirectory = Path.GetDirectoryName(toolPath),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };


            proc.StartInfo = psi;

            //绑定输出事件
            proc.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {
                    return;
                }

                SendBurnLog(e.Data);
                if (e.Data.Contains("{\"progress\":"))
                {
                    // Every non-digit is stripped from the line, so {"progress":45} yields 45; a
                    // value of 100 is held back until the run has succeeded.
                    progress = int.Parse(Regex.Replace(e.Data, @"[^0-9]+", ""));
                    if (progress < 100) { SendBurnProgress(progress); }

                }
                else if (e.Data.Contains("{\"ErrorCode\":") && e.Data.Contains("\"ErrorMsg\":"))
                {
                    // An error line is kept as detail but leaves the code unchanged; the code
                    // stays BurningFailed unless the success marker also appears.
                    resultMsg.MessageDetail = e.Data;
                }
                else if (e.Data.Contains("[All Success]"))
                {
                    resultMsg.Code = CommonCode.BurnedSuccessfully;
                }

            };
            proc.Start();
            proc.BeginOutputReadLine();
            // Standard error is read too, but no handler is attached to it, so its lines are
            // neither logged nor parsed.
            proc.BeginErrorReadLine();
            proc.WaitForExit();
            proc.Close();
            proc.Dispose();

            if (resultMsg.Code == CommonCode.BurnedSuccessfully)
            {
                // On success, waits 1.5 seconds before reporting 100.
                System.Threading.Thread.Sleep(1500);
                SendBurnProgress(100);
            }
            resultMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(resultMsg.Code);
            retMsg = resultMsg;
            return resultMsg.Code == CommonCode.BurnedSuccessfully;
        }
    }
}
