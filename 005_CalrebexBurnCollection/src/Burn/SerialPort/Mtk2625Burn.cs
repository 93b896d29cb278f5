/*
 * Runs a download tool for an MT2625 device, passing it the port, the quoted firmware path, the
 * quoted tool directory and a start address read from a YAML flash configuration file. Tool and
 * firmware paths that contain Chinese characters are rejected, and the configuration must be read
 * before the command is built, because that fills beginAddress. The tool's standard output is
 * turned into stage messages, progress, mapped error codes and a success marker. The
 * three-argument overload uses BurnBaseInfo.ToolRootDir and wraps the result with ReturnResult.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;
using System;
using System.Text.RegularExpressions;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    // MTK Tools的下载工具
    public class Mtk2625Burn : SpecifiedBurnBase
    {
        /// <summary>
        /// Start address taken from the first ROM entry of the configuration's main region; it is
        /// reloaded on every burn.
        /// </summary>
        private int beginAddress;
        /// <summary>
        /// A static lock, so reading and deserializing the configuration is done by one instance at
        /// a time across all instances.
        /// </summary>
        static private object yamlObj = new object();
        protected string cfgPath = "";

        public Mtk2625Burn()
        {
            // This is a relative path, so it is resolved against the process's current directory,
            // not against toolRootPath.
            cfgPath = @"ExternalTools\MtkDownload\cfg\mt2625_flash_download.cfg";
        }
        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            string toolFilePath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.MtkDownloadTool);

            if (!IsInputParasCorrect(portName, toolFilePath, firmwareList, out retMsg))
            {
                return false;
            }
            if (FunctionHelper.IsHasChinese(toolFilePath))
            {                
                return ReturnMessage(CommonCode.NoSupportChinese,out retMsg);
            }
            if (FunctionHelper.IsHasChinese(firmwareList[0].FilePath))
            {                
                return ReturnMessage(CommonCode.NoSupportChinese,out retMsg);
            }
            if (!this.SetConfigParas(out retMsg))
            {
                return false;
            }
            // For example, COM5 with a begin address of 4096 gives COM5 "D:\fw\a.bin"
            // "D:\tools\MtkDownload" 4096, with the address written as a decimal number. baudRate
            // is not passed to this tool.
            string cmd = string.Format("{0} \"{1}\" \"{2}\" {3}", portName, firmwareList[0].FilePath, Path.GetDirectoryName(toolFilePath), beginAddress);
            if (firmwareList[0].IsNeedFormat)
            {
                cmd += " -f";
            }
            return CallBurnTool(cmd, toolFilePath, out retMsg);
        }

        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            BurnResultModel burnMsg;
            var ret = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out burnMsg);
            return ReturnResult(ret, burnMsg);
        }

        private bool CallBurnTool(string cmd, string toolPath,out BurnResultModel retMsg)
        {
            // Unlike handlers that stop at the first decisive line, this one keeps overwriting
            // code, so the last error or success line seen wins.
            int code = -1;
            int progress = 0;
            errMsg = "";

            Process p = new Process
            {
                StartInfo =
                {
                    FileName = toolPath,
                    Arguments = cmd,
                    WorkingDirectory = Path.GetDirectoryName(toolPath),
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                }
            };
            // Only standard output is parsed. Standard error is read asynchronously but has no
            // handler, so its lines are thrown away.
            p.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                {                    
                    return;
                }
                SendBurnLog(e.Data);
                // The stage messages are a separate if-chain from the checks below, so one line
                // can produce both a stage message and a progress or result.
                if (e.Data.Contains("Connect the serial port "))
                {
                    SendBurnMessage(UpgradeCode.ConntectSerialPort);
                }
                else if (e.Data.Contains("Start erasing"))
                {
                    SendBurnMessage(CommonCode.StartErase);
                }
                else if (e.Data.Contains("Start burning firmware"))
                {
                    SendBurnMessage(CommonCode.AtBurnFirmware);
                }
                if (e.Data.Contains("{\"progress\":"))
                {
                    // Removes every non-digit and parses what is left; for example,
                    // {"progress":57} gives 57.
                    progress = int.Parse(Regex.Replace(e.Data, @"[^0-9]+", ""));
                    SendBurnProgress(progress);
                }
                else if (e.Data.Contains("{\"ErrorCode\":") && e.Data.Contains("\"ErrorMsg\":"))
                {
                    errMsg = e.Data;
                    // Keeps only the text before the first comma and reads its digits; for
                    // example, {"ErrorCode":2,"ErrorMsg":"..."} gives 2, which maps to
                    // OpenPortFailed. The whole line becomes the detail text.
                    code = GetMsgCode(int.Parse(Regex.Replace(errMsg.Split(',')[0], @"[^0-9]+", "")));
                }
                else if (e.Data.Contains("[All Success]"))
                {
                    code = CommonCode.BurnedSuccessfully;
                }
            };
            // There is no try/catch here, so an exception from starting or reading the tool
            // reaches the caller.
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            p.WaitForExit();
            p.Close();
            p.Dispose();
            retMsg = new BurnResultModel()
            {
                Code = code == -1 ? CommonCode.BurningFailed : code,
                MessageDetail = errMsg
            };
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            if (retMsg.Code == CommonCode.BurnedSuccessfully)
            {
                SendBurnProgress(100);                                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets retMsg to null on success, so the caller's result comes from CallBurnTool.
        /// </summary>
        private bool SetConfigParas(out BurnResultModel retMsg)
        {
            SendBurnMessage(CommonCode.SetBurnParas);
            MktConfigModel configModel = null;
            lock (yamlObj)
            {
                configModel = YamlUtilHelper.Deserialize<MktConfigModel>(File.ReadAllText(cfgPath));
            }
            if (configModel == null)
            {
                // A configuration that deserializes to null yields ReadCfgFailed.
                return ReturnMessage(SerialPortCode.ReadCfgFailed,out retMsg,false,"");
            }
            beginAddress = configModel.MainRegion.RomList[0].Rom.BeginAddress;
            retMsg = null;
            return true;
        }

        /// <summary>
        /// Maps the tool's error numbers 1, 2, 3 and 5; 4 and any other number become
        /// BurningFailed.
        /// </summary>
        private int GetMsgCode(int code)
        {
            switch (code)
            {
                case 1: return CommonCode.ParameterError;
                case 2: return SerialPortCode.OpenPortFailed;
                case 3: return CommonCode.BurningAbnormal;
                case 5: return CommonCode.NoBurnFileExist;
                default: return CommonCode.BurningFailed;
            }
        }
    }
}
