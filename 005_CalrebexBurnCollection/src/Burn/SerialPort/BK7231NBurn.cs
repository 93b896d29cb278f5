using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// BK7231N硬烧录（bk_writer.exe，整片固件从0地址写入）
    /// </summary>
    public class BK7231NBurn : SpecifiedBurnBase, IBurnBase
    {
        /// <summary>
        /// 烧录工具相对路径
        /// </summary>
        protected virtual string ToolEnd => ToolPathInfo.BK7231NTool;

        /// <summary>
        /// 芯片类型参数
        /// </summary>
        protected virtual string ChipName => "BK7231N";

        #region 公开方法
        /// <summary>
        /// 启动BK7231N进行固件烧录
        /// </summary>
        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            //1.查找工具路径
            var toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolEnd);

            //2.校验入参  目前只支持一个固件烧录
            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
                return false;

            //3.构建烧录参数
            var cmd = $"-t{ChipName} -p{portName}@{baudRate} -f\"{firmwareList[0].FilePath}\"@00000000 -e2 -R";

            //4.调用烧录工具
            SendBurnMessage(CommonCode.StartBurn);
            return CallBurnTool(cmd, toolPath, out retMsg);
        }

        /// <summary>
        /// 启动BK7231N进行固件烧录
        /// </summary>
        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            bool result = this.BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out BurnResultModel retMsg);
            return ReturnResult(result, retMsg);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 调用烧录工具，解析 "Writing Flash ...N%"、"Verified Flash OK" 和 "... Failed, code N"
        /// </summary>
        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            int returnCode = -1;
            errMsg = "";
            var process = new Process();
            process.StartInfo.FileName = toolPath;
            process.StartInfo.Arguments = cmd;
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(toolPath);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null || returnCode != -1)
                {
                    return;
                }
                SendBurnLog(e.Data);
                string outline = e.Data.Trim();
                if (outline.Contains("Failed"))
                {
                    errMsg = $"{ChipName}烧录失败，入参：{cmd}，原因：{outline}";
                    int codeIndex = outline.LastIndexOf("code");
                    returnCode = codeIndex != -1 && int.TryParse(outline.Substring(codeIndex + 5).Trim(), out int code)
                        ? EscapeErrorCode.GetBKCode(code) : CommonCode.BurningFailed;
                }
                else if (outline.StartsWith("Writing Flash ...") && int.TryParse(outline.Replace("Writing Flash ...", "").Replace("%", "").Trim(), out int progress))
                {
                    SendBurnProgress(progress);
                }
                else if (outline.Contains("Verified Flash OK"))
                {
                    returnCode = CommonCode.BurnedSuccessfully;
                }
            };
            try
            {
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                returnCode = CommonCode.BurnExecAbnormal;
                errMsg = $"{ChipName}烧录异常，入参：{cmd}，原因：{ex}";
            }
            finally
            {
                process.Close();
            }
            if (returnCode == -1)
            {
                returnCode = CommonCode.BurningFailed;
                errMsg = $"{ChipName}烧录失败，入参：{cmd}，原因：未有烧录信息";
            }
            if (returnCode == CommonCode.BurnedSuccessfully)
            {
                SendBurnProgress(100);
            }
            return ReturnMessage(returnCode, out retMsg, returnCode == CommonCode.BurnedSuccessfully, errMsg);
        }
        #endregion
    }
}
