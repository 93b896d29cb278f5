/*
 * Burns firmware with an external tool that addresses the port as a /dev/ttyS device. A COM port
 * name is turned into a zero-based ttyS index, the baud rate is snapped to one the tool accepts,
 * and the firmware size in KB is stored so that progress can be worked out. CallBurnTool reads the
 * tool's standard error for progress and the result, only logs standard output, and kills the tool
 * after 60 seconds. The three-argument overload uses BurnBaseInfo.ToolRootDir and wraps the result
 * with ReturnResult.
 */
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
    /// HS6221C下载工具
    /// </summary>
    public class HS6221CBurn : SpecifiedBurnBase
    {
        int processId = -1;
        /// <summary>
        /// Size of the firmware in KB, used as the divisor for progress; it is set on each burn
        /// before the tool starts, and 1000 is its value before the first burn.
        /// </summary>
        long m_firmwareSize = 1000L;
        public override bool BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList, string toolRootPath, out BurnResultModel retMsg)
        {
            string toolFilePath = FunctionHelper.GetToolFilePath(toolRootPath, ToolPathInfo.HS6221CTool);
            if (!base.IsInputParasCorrect(portName, toolFilePath, firmwareList, out retMsg))
            {
                return false;
            }
            int portId;
            if (!this.GetPortId(portName, out portId))
            {
                return false;
            }
            // Integer division truncates; for example, a file of 200,000 bytes gives 195.
            this.m_firmwareSize = new FileInfo(firmwareList[0].FilePath).Length / 1024;//换算固件文件的大小，单位k
            // For example, COM3 at 115200 gives --serial /dev/ttyS2 --baudrate 115200 followed by
            // the fixed options and the quoted firmware path.
            string cmd = string.Format(" --serial /dev/ttyS{0} --baudrate {1} --chip-select 0 --clock 8000000 --width 2 --delay 5 --app 0 --app-file  \"{2}\" --verify",
                portId, this.FitBaudrate(baudRate), firmwareList[0].FilePath);
            SendBurnLog(cmd);
            SendBurnMessage(CommonCode.StartBurn);
            return CallBurnTool(cmd, toolFilePath, out retMsg);

        }

        public override CommonResultModel BurnFirmware(string portName, int baudRate, IList<FirmwareInfoModel> firmwareList)
        {
            BurnResultModel burnMsg;
            var ret = BurnFirmware(portName, baudRate, firmwareList, BurnBaseInfo.ToolRootDir, out burnMsg);
            return ReturnResult(ret, burnMsg);
        }

        /// <summary>
        /// 调用下载工具进行烧录
        /// </summary>
        /// <returns>返回升级结果信息</returns>
        private bool CallBurnTool(string cmd, string toolPath, out BurnResultModel retMsg)
        {
            Process process = null;
            // The handlers share result, Blocks and progress with this method; result stays -1
            // until a decisive line arrives.
            int result = -1;
            retMsg = new BurnResultModel();
            int Blocks = 0;
            int progress = 0;
            errMsg = "";
            try
            {
                process = new Process();
                process.StartInfo.FileName = toolPath;
                process.StartInfo.Arguments = cmd;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(toolPath);
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;

                // This tool writes its progress and status to standard error, so this handler
                // decides the outcome, and it ignores every line after the first decisive one.
                process.ErrorDataReceived += (sender, e) =>
                {
                    if (result != -1)
                    {                        
                        return;
                    }
                    if (e.Data == null)
                    {                        
                        return;
                    }
                    SendBurnLog(e.Data);
                    if (e.Data.Contains("................................"))
                    {
                        SendBurnMessage(CommonCode.StartBurn);
                        // Each row of dots counts as one 32 KB block; with 195 KB, three rows give
                        // 3*32*100/195 = 9600/195 = 49. Multiplying before dividing keeps the
                        // integer result from falling to 0.
                        Blocks++;
                        //固件每次烧录32K，进度条打印32个点
                        progress = Blocks * 32 * 100 / (int)m_firmwareSize;
                        SendBurnProgress(progress);
                    }
                    // "success" is tested before "-Error"; an error line is also kept as the
                    // detail text of the result.
                    if (e.Data.Contains("success"))
                    {
                        result = CommonCode.BurnedSuccessfully;
                    }
                    else if (e.Data.Contains("-Error"))
                    {
                        SendBurnMessage(CommonCode.BurningFailed);
                        result = CommonCode.BurningFailed;
                        errMsg = e.Data;
                    }
                };
                // Standard output is only logged.
                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                    {                        
                        return;
                    }
                    SendBurnLog(e.Data);
                };
                process.Start();
                this.processId = process.Id;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Waits up to 60 seconds. If the tool exits in time, the parameterless WaitForExit
                // then lets the asynchronous readers drain; if not, the tool is killed and
                // whatever result was seen so far is used.
                if (process.WaitForExit(60000))
                {
                    process.WaitForExit();
                }
                else
                {
                    process.Kill();
                }
                if (result == CommonCode.BurnedSuccessfully)
                {
                    retMsg.Code = CommonCode.BurnedSuccessfully;
                    if (progress < 100)
                    {
                        SendBurnProgress(100);
                    }
                }
                else
                {
                    if (result >= 0)
                    {
                        retMsg.Code = result;
                    }
                    else
                    {
                        // A result still at -1, for example after a timeout with no decisive line,
                        // is reported as BurningFailed.
                        retMsg.Code = CommonCode.BurningFailed;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the normal path, an exception here is not logged; only the code and the
                // detail text record it.
                retMsg.Code = CommonCode.BurnExecAbnormal;
                errMsg = string.Format("cmd：{0}，exception：{1}", cmd, ex);
            }
            finally
            {
                if (process != null)
                {
                    process.Close();
                }
            }
            retMsg.Message = InfoCodeDescription.GetCurrentInfoCodeDesc(retMsg.Code);
            retMsg.MessageDetail = errMsg;            
            return retMsg.Code == CommonCode.BurnedSuccessfully;
        }

        /// <summary>
        /// 根据下载工具返回的进度信息获取百分比进度
        /// </summary>
        /// <param name="source"></param>
        /// <param name="percent">返回的百分比</param>
        /// <returns>下载工具返回信息中是否包含进度数据</returns>
        public bool GetPercentValue(string source, out int percent)
        {            
            // Takes the text between "\"Progress\":" and "}"; for example, {"Progress":45} gives
            // "45" and then 45. Empty or non-numeric text returns false with 0.
            string percentStr = FunctionHelper.GetSpecifiedString(source, "\"Progress\":", "}");
            percentStr.Trim();
            if (string.IsNullOrEmpty(percentStr))
            {
                percent = 0;
                return false;
            }
            if (FunctionHelper.IsNumeric(percentStr))
            {
                percent = int.Parse(percentStr);
            }
            else
            {
                percent = 0;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取端口的Id
        /// </summary>
        /// <param name="PortName"></param>
        /// <param name="PortId"></param>
        /// <returns></returns>
        private bool GetPortId(string PortName, out int PortId)
        {
            // Upper-cases the name and removes "COM"; for example, "com4" gives "4" and then index
            // 3, because ttyS numbering starts at 0. A non-numeric remainder returns false with 0.
            PortId = 0;
            string str = PortName.ToUpper().Replace("COM", "");
            if (FunctionHelper.IsNumeric(str))
            {
                PortId = int.Parse(str) - 1;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 将实际波特率数字转换成工具支持的波特率数字，工具支持921600、460800、115200，
        /// 小于115200时使用921600进行烧录
        /// </summary>
        /// <param name="baudrate">实际波特率数字</param>
        /// <returns>返回工具支持的波特率数字</returns>
        private int FitBaudrate(int baudrate)
        {            
            // For example, 1000000 gives 921600, 500000 gives 460800 and 200000 gives 115200.
            if (baudrate >= 921600)
            {
                return 921600;
            }
            if (baudrate >= 460800)
            {
                return 460800;
            }
            if (baudrate >= 115200)
            {
                return 115200;
            }          
            return 921600;
        }
    }
}
