/*
 * Flashes one firmware image to a BK3432 over a serial port. It runs an external flashing tool
 * through cmd.exe and turns the tool's console output into progress, log and result events.
 * BurnFirmware finds the tool under the tool root and checks the inputs with the base-class
 * validator. It then builds the tool arguments from the first firmware entry only, reports
 * StartBurn and hands control to CallBurnTool. CallBurnTool reads the tool's output line by line
 * until it sees a success line, a failure line or the end of output. It then packs the outcome
 * into a BurnResultModel. A static lock shared by every instance spaces out tool launches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;

namespace Calrebex.BurnCollection.Burn.SerialPort
{
    /// <summary>
    /// BK3432硬烧录
    /// </summary>
    public class BK3432Burn : SpecifiedBurnBase, IBurnBase
    {
        /// <summary>
        /// 烧录工具启动线程锁
        /// </summary>
        private static object singleObj = new object();

        #region 公开方法
        /// <summary>
        /// 启动BK3432进行固件烧录
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="firmwareList"></param>
        /// <param name="toolRootPath"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            //1.查找工具路径
            var toolPath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.BK3432Tool);

            //2.校验入参  目前只支持一个固件烧录
            if (!IsInputParasCorrect(portName, toolPath, firmwareList, out retMsg))
                return false;

            //3.构建升级参数
            var cmd = $"-tBK7231 -p{portName}@{baudRate} -f\"{firmwareList[0].FilePath}\"@00022000 -e2 -R";//BK3432烧录

            //4.调用烧录工具
            SendBurnMessage(CommonCode.StartBurn);
            // The bool is true only when the tool printed its verified-flash line. In every case
            // retMsg carries the code, its description and the detail text.
            return CallBurnTool(cmd, toolPath, out retMsg);
        }

        /// <summary>
        /// 启动BK3432进行固件烧录
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="baudRate"></param>
        /// <param name="firmwareList"></param>
        /// <returns></returns>
        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            BurnResultModel retMsg;
            // The short overload always uses the configured BurnBaseInfo.ToolRootDir as the tool
            // root.
            bool result = this.BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out retMsg);
            // ReturnResult converts the success flag and the BurnResultModel into the
            // CommonResultModel form that the short overload returns.
            return ReturnResult(result, retMsg);
        }
        #endregion

        #region 私有方法
        /// <summary>
        /// 调用烧录工具
        /// </summary>
        /// <param name="cmd">入参</param>
        /// <param name="toolPath">烧录工具地址</param>
        /// <param name="retMsg">（out）打印烧录信息</param>
        /// <returns>是否烧录成功</returns>
        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            // The lock is held through the 100 ms pause, so concurrent burns pass this point one
            // at a time, at least 100 ms apart, before each starts its own tool process.
            lock (singleObj)
            {
                Thread.Sleep(100);
            }
            // -1 means that no final line has been recognised yet. After the loop it becomes
            // BurningFailed with a no-burn-information message.
            int returnCode = -1;
            int progress = 0;
            // errMsg is cleared so that a message left over from an earlier burn on this instance
            // is not reported again.
            errMsg = "";
            var process = new Process();
            // The tool is not started directly. A hidden cmd.exe is started, and the tool's
            // command line is then typed into its standard input.
            process.StartInfo.FileName = "cmd.exe";             //设置要启动的应用程序
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(toolPath); //设置工作目录
            process.StartInfo.UseShellExecute = false;           //不使用系统外壳程序启动 
            process.StartInfo.RedirectStandardInput = true;       //重定向输入
            process.StartInfo.RedirectStandardOutput = true;      //重定向输出
            process.StartInfo.RedirectStandardError = true;       //重定向错误
            process.StartInfo.CreateNoWindow = true;              //不显示窗口
            process.Start();
            // Standard error is read asynchronously with no handler attached. This keeps its pipe
            // drained, and its text is discarded.
            process.BeginErrorReadLine();
            // The tool path is quoted and the arguments are escaped so that cmd does not treat
            // characters such as & in them as its own operators. The trailing &exit makes cmd.exe
            // quit once the tool returns. That closes standard output and lets the read loop below
            // end.
            process.StandardInput.WriteLine("\"" + toolPath + "\" " + EscapeShellChars(cmd) + " &exit");
            process.StandardInput.AutoFlush = true;
            try
            {
                while (true)
                {
                    // Once EndOfStream is true the output has closed and the else branch ends the
                    // loop. A line that matches none of the tests is only logged.
                    if (!process.StandardOutput.EndOfStream)
                    {
                        string outline = process.StandardOutput.ReadLine();
                        if (outline == null)
                            continue;

                        SendBurnLog(outline);
                        if (outline.Contains("Failed"))
                        {
                            errMsg = $"BK3432烧录失败，入参：{cmd}，原因：{outline.Trim()}";
                            // The text after the last "code" plus one more character is parsed as
                            // the tool's error number. For example, a line ending in "code 3"
                            // yields 3, which GetBKCode maps to a result code. If "code" is
                            // missing or the text is not a number, the result is BurningFailed.
                            int codeIndex = outline.LastIndexOf("code");
                            if (codeIndex == -1)
                            {
                                returnCode = CommonCode.BurningFailed;
                                break;
                            }

                            try
                            {
                                returnCode = EscapeErrorCode.GetBKCode(int.Parse(outline.Trim().Substring(codeIndex + 5)));
                                break;
                            }
                            catch
                            {
                                returnCode = CommonCode.BurningFailed;
                                break;
                            }
                        }
                        else if (outline.Contains("Writing"))
                        {
                            // For example, "Writing Flash ... 45%" becomes 45. A Writing line in
                            // any other format makes int.Parse throw, and the outer catch reports
                            // BurningAbnormal.
                            progress = int.Parse(outline.Replace("Writing Flash ...", "").Replace("%", "").Trim());
                            SendBurnProgress(progress);
                        }
                        else if (outline.Contains("Verified Flash OK"))
                        {
                            // This is the only line that yields success. Progress is forced to 100
                            // because the last Writing line may have shown less.
                            returnCode = CommonCode.BurnedSuccessfully;
                            SendBurnProgress(100);
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                    Thread.Sleep(5);
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading or parsing ends the burn as BurningAbnormal. The
                // exception text is kept in the detail message.
                returnCode = CommonCode.BurningAbnormal;
                errMsg = $"BK3432烧录时解析数据异常，入参：{cmd}，原因：{ex.ToString()}";
            }
            finally
            {
                // Close runs on every path, including a break out of the loop or an exception, and
                // releases the Process object's resources.
                process.Close();
            }
            if (returnCode == -1)
            {
                returnCode = CommonCode.BurningFailed;
                errMsg = $"BK3432烧录失败，入参：{cmd}，原因：未有烧录信息";
            }
            retMsg = new BurnResultModel()
            {
                Code = returnCode,
                Message = InfoCodeDescription.GetCurrentInfoCodeDesc(returnCode),
                MessageDetail = errMsg
            };
            return returnCode == CommonCode.BurnedSuccessfully;
        }

        /// <summary>
        /// 转义命令行特殊字符
        /// </summary>
        /// <param name="text">命令参数</param>
        /// <returns>转义后的参数</returns>
        private static string EscapeShellChars(string text)
        {
            // Example: a&b becomes a^&b, while "x&y" stays unchanged because the & is inside
            // quotes. The quote character itself toggles the state before the test, so quotes are
            // never prefixed.
            var sb = new StringBuilder();
            bool inQuotes = false;
            foreach (var c in text ?? "")
            {
                // Every cmd metacharacter in this set outside double quotes is prefixed with ^;
                // a null input gives an empty string.
                if (c == '"')
                    inQuotes = !inQuotes;
                if (!inQuotes && "^&|<>()".IndexOf(c) >= 0)
                    sb.Append('^');
                sb.Append(c);
            }
            return sb.ToString();
        }
        #endregion
    }
}
