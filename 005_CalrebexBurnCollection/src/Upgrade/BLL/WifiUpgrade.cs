/*
 * Upgrades a WiFiServer device over a serial port or TCP: enter test mode, send size and CRC32,
 * change the serial baud rate if needed, start, stream the file, end and reset. Upgrade works on
 * the server field set by the connecting overload, and its finally block always resets and stops
 * that server. TransFile streams fixed 4096-byte packages with its own retry rules and returns its
 * own error code instead of the server's. The access-point overload is not supported and returns
 * NoSupport without creating a server.
 */
using System.IO;
using System.Linq;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;
using Calrebex.BurnCollection.Upgrade.Server;
using Calrebex.Model;
using Calrebex.Module;
using CalrebexWiFiConnectCom;
namespace Calrebex.BurnCollection.Upgrade.BLL
{
    public class WiFiUpgrade : UpgradeBase, IUpgradeBase, IUpgrade
    {
        private WiFiServer server=null;
        public CommonResultModel UpgradeFirmware(string portName, int baudRate, int upgradeBaudRate, FirmwareInfoModel firmwareInfo)
        {
            SendUpgradeMessage(UpgradeCode.ConntectSerialPort);
            CommunicationServerBuilder builder = new CommunicationServerBuilder();
            ComPortParas comPortParas = new ComPortParas
            {
                PortName = portName,
                BaudRate = baudRate 
            };
            builder.UseSerialPort(comPortParas);
            server = builder.Build<WiFiServer>() as WiFiServer;
            if (server == null || !server.Start())
            {
                return FunctionHelper.ReturnResult(SerialPortCode.OpenPortFailed, false);
            }
            SendUpgradeProgress(5);
            return Upgrade(upgradeBaudRate, firmwareInfo);
        }
        /// <summary>
        /// Over TCP the configuration request carries a fixed 1500000. The baud switch in Upgrade
        /// is skipped because the connection does not use ComPortParas.
        /// </summary>
        public CommonResultModel UpgradeFirmware(string ip, int port, FirmwareInfoModel firmwareInfo)
        {
            SendUpgradeMessage(UpgradeCode.CreateConnect);
            CommunicationServerBuilder builder = new CommunicationServerBuilder();
            TCPClientParas tcpParas = new TCPClientParas()
            {
                HostName = ip,
                Port = port
            };
            builder.UseTCPClient(tcpParas);
            server = builder.Build<WiFiServer>() as WiFiServer;
            if (server == null || !server.Start())
            {
                return FunctionHelper.ReturnResult(UpgradeCode.ConnectFailed, false);
            }
            SendUpgradeProgress(5);
            return Upgrade( 1500000, firmwareInfo);
        }

        public CommonResultModel UpgradeFirmware(string ip, int port, string apName, FirmwareInfoModel firmwareInfo)
        {
            return FunctionHelper.ReturnResult(CommonCode.NoSupport, false);
        }
        private CommonResultModel Upgrade( int upgradeBaudRate, FirmwareInfoModel firmwareInfo)
        {
            try
            {
                SendUpgradeMessage(UpgradeCode.EnterTestMode);
                // Maps to sendRetryTimes 200, receiveRetryTimes 10 and receiveRetryInterval 10 in
                // WiFiServer.EnterTestMode, which may send up to 20 more times if the reply is
                // empty.
                if (!server.EnterTestMode(200, 10, 10))
                {
                    return FunctionHelper.ReturnResult(server.ErrorCode, false);
                }
                SendUpgradeProgress(10);

                SendUpgradeMessage(UpgradeCode.ConfigUpgradeParas);
                // The file is read after test mode is entered, so a read exception still passes
                // through the finally block, which stops the server.
                byte[] fileBytes = GetFileBytes(firmwareInfo.FilePath);
                if (fileBytes == null)
                {
                    return FunctionHelper.ReturnResult(CommonCode.ReadFirmwareFailed, false);
                }
                if (fileBytes.Length == 0)
                {
                    return FunctionHelper.ReturnResult(CommonCode.FirmwareNoContent, false);
                }


                UpgradeConfigParameterReq req =
                    new UpgradeConfigParameterReq
                    {
                        Baud = upgradeBaudRate,
                        Crc32 = FileCrcHelper.GetCRC32(fileBytes),
                        Size = fileBytes.Length
                    };
                if (!server.UpgradeConfigParameter(req, out BaseRsp baseRsp, 1, 5, 300))
                {
                    return FunctionHelper.ReturnResult(server.ErrorCode, false);
                }
                // The half-second pauses around the baud switch separate the accepted
                // configuration, the speed change and StartupUpgrade. Only serial connections
                // change speed.
                System.Threading.Thread.Sleep(500);
                if (server.ConnectEntity.GetParas().GetType() == typeof(ComPortParas))
                {
                    server.ConnectEntity.SetParas(new ComPortParas { BaudRate = upgradeBaudRate });
                }
                System.Threading.Thread.Sleep(500);
                SendUpgradeProgress(15);
                SendUpgradeMessage(UpgradeCode.StartUpgrade);
                if (!server.StartupUpgrade(out baseRsp, 1, 100, 300))
                {
                    return FunctionHelper.ReturnResult(server.ErrorCode, false);
                }

                SendUpgradeProgress(20);
                SendUpgradeMessage(UpgradeCode.TransUpgradeData);

                // TransFile's errCode replaces server.ErrorCode here, because TransFile maps every
                // package failure to FirmwareNoReturn or FirmwareReturnFailed.
                if (!TransFile(fileBytes, out int errCode))
                {
                    return FunctionHelper.ReturnResult(errCode, false);
                }

                SendUpgradeProgress(90);
                SendUpgradeMessage(UpgradeCode.EndUpgrade);
               
                // Two send attempts are allowed for this command, against one for the other steps.
                if (!server.EndUpgrade(out baseRsp, 2, 5, 300))//传完文件需要马上结束升级，否则下次升级就没机会进入测试模式了
                {
                    return FunctionHelper.ReturnResult(server.ErrorCode, false);
                }
                SendUpgradeProgress(95);
                SendUpgradeMessage(UpgradeCode.ResetDevice);
                if (!server.ResetModule(1, 20, 300))
                {
                    return FunctionHelper.ReturnResult(server.ErrorCode, false);
                }
                SendUpgradeProgress(100);
                return FunctionHelper.ReturnResult(UpgradeCode.UpgradeSuccessfully, true);
            }
            finally
            {
                server?.DataHandler.Reset();
                server?.FrameHandler.Reset();
                server?.Stop();
            }
            
        }
        /// <summary>
        /// Reads the whole file with a single Read call. The catch only rethrows, so exceptions
        /// reach Upgrade after the stream has been closed.
        /// </summary>
        private byte[] GetFileBytes(string filePath)
        {

            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            try
            {
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                return bytes;
            }
            catch
            {
                throw;
            }
            finally
            {
                fs.Close();
                fs.Dispose();
                fs = null;
            }
        }
        /// <summary>
        /// Sends the file in 4096-byte packages through server.Upgrade. The first package gets one
        /// attempt with a longer wait (600, 50), followed by a 2-second pause. Each later package
        /// gets up to three attempts (200, 10), followed by a 20 ms pause. For a 10000-byte file,
        /// packageCount is 3 and the progress reports are 43, 66 and 90.
        /// </summary>
        private bool TransFile(byte[] fileBytes,out int errCode)
        {
            int everyTransLen = 4096;
            int packageCount = fileBytes.Length / everyTransLen + 1;
            
            int currentLen = 0;
            bool skipGetReturnValue=false;
            int times = 0;
            #region 失败重试
            // errCode stays -1 on success. Every false return sets it first.
            errCode = -1;
            BaseRsp rsp=new BaseRsp();
            int percent = 0;
            int pre = 0;
            for (int i = 1; i <= packageCount; i++)
            {
                currentLen= i == packageCount ? fileBytes.Length - (i - 1) * everyTransLen : everyTransLen;
                // Integer progress i * 70 / packageCount. It is reported only when it changes, so
                // the transfer fills the range 20 to 90.
                percent = i * 70 / packageCount;
                if (i == 1)
                {
                    skipGetReturnValue = server.Upgrade(fileBytes.Take(currentLen).ToArray(), out rsp,1, 600, 50);
                    // On the first package, a false return or a null reply is reported as
                    // FirmwareNoReturn, with no retry.
                    if (!skipGetReturnValue || rsp == null)
                    {
                        errCode = UpgradeCode.FirmwareNoReturn;
                        return false;
                    }
                    if (!rsp.Ret)
                    {
                        errCode = UpgradeCode.FirmwareReturnFailed;
                        return false;
                    }
                    pre = percent;
                    SendUpgradeProgress(20 + pre);
                    System.Threading.Thread.Sleep(2000);
                    continue;
                }
                times = 0;
                // The break leaves times below 3, so times == 3 below means all three attempts
                // failed. The last attempt's result then decides which code is returned.
                for (; times < 3; times++)
                {
                    skipGetReturnValue = server.Upgrade(fileBytes.Skip((i-1)*everyTransLen).Take(currentLen).ToArray(), out rsp, 1, 200, 10);
                    if (skipGetReturnValue &&  rsp!= null && rsp.Ret)
                    {
                        break;//传输文件正常退出
                    }
                }
                if (times == 3)
                {
                    if (!skipGetReturnValue || rsp == null)
                    {
                        errCode = UpgradeCode.FirmwareNoReturn;
                        return false;
                    }
                    errCode = UpgradeCode.FirmwareReturnFailed;
                    return false;

                }
                if (percent != pre)
                {
                    pre = percent;
                    SendUpgradeProgress(20 + pre);
                }
                System.Threading.Thread.Sleep(20);

            }
            #endregion
            return true;
        }

    }
}
