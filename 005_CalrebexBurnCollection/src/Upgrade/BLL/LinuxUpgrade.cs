/*
 * Drives a firmware upgrade over a serial port, over TCP, or over TCP after joining a named Wi-Fi
 * access point, using a LinuxServer held in the server field. Each public UpgradeFirmware builds
 * and starts that server and then hands off to Upgrade. Upgrade enters test mode, sends the file
 * size and CRC32, switches the serial baud rate if needed, streams the file in packages, ends the
 * upgrade and reboots. When a non-TCP device answers the test-mode request with five bytes or
 * fewer, Upgrade passes the rest to UpgradeWithWiFi, which runs the same steps with a second
 * command set. Progress climbs from 5 to 100, and Upgrade's finally block resets and stops the
 * server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrebex.BurnCollection.Conf;
using Calrebex.BurnCollection.Enums;
using Calrebex.BurnCollection.Help;
using Calrebex.BurnCollection.Model;
using Calrebex.BurnCollection.Upgrade.Server;
using Calrebex.Model;
using Calrebex.Module;
using CalrebexWiFiConnectCom;
namespace Calrebex.BurnCollection.Upgrade.BLL
{
    public class LinuxUpgrade : UpgradeBase, IUpgradeBase, IUpgrade
    {
        /// <summary>
        /// Set by each UpgradeFirmware overload before Upgrade runs. Every private step reads it
        /// afterwards, so a connect overload must always run first.
        /// </summary>
        private LinuxServer server = null;
        /// <summary>
        /// Opens the serial port at baudRate for the handshake. upgradeBaudRate is only sent to the
        /// device and applied to the port after the device accepts the upgrade parameters.
        /// </summary>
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
            // Build's result is cast with as, so an object that is not a LinuxServer becomes null
            // and is reported the same way as a Start that fails.
            server = builder.Build<LinuxServer>() as LinuxServer;
            if (server == null || !server.Start())
            {
                return FunctionHelper.ReturnResult(SerialPortCode.OpenPortFailed, false);
            }
            SendUpgradeProgress(5);
            return Upgrade(upgradeBaudRate, firmwareInfo);
        }
        /// <summary>
        /// TCP path: the caller gives no baud rate, so Upgrade receives a fixed 1500000. That value
        /// only goes into the configuration request, because Upgrade changes the baud rate only on
        /// ComPortParas connections.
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
            server = builder.Build<LinuxServer>() as LinuxServer;
            if (server == null || !server.Start())
            {
                return FunctionHelper.ReturnResult(UpgradeCode.ConnectFailed, false);
            }
            SendUpgradeProgress(5);
            return Upgrade( 1500000, firmwareInfo);
        }

        /// <summary>
        /// Joins the access point named apName with the last wireless adapter in the list, then
        /// runs the TCP overload against ip and port.
        /// </summary>
        public CommonResultModel UpgradeFirmware(string ip, int port, string apName, FirmwareInfoModel firmwareInfo)
        {
            SendUpgradeMessage(UpgradeCode.ConnectDeviceAP);
            List<WlanInformation> wlanInfoList = WiFiConnect.GetNetworkCardNameList();
            if (wlanInfoList.Count <= 0)
            {
                return FunctionHelper.ReturnResult(UpgradeCode.NoTestWirelessCard, false);
            }
            WlanInformation wlanInformation = wlanInfoList[wlanInfoList.Count - 1];
            List<WiFiSSID> ssids = WiFiConnect.ScanSSID(wlanInformation);
            int times = 0;
            // Up to 30 rounds: each round looks for an exact SSID match in the latest scan, and
            // otherwise waits 2 seconds and rescans, so giving up takes at least about 60 seconds.
            for (; times < 30; times++)
            {
                if (ssids.Count>0)
                {
                    WiFiSSID ssid = ssids.FirstOrDefault(p => p.SSID == apName);
                    if (ssid != null)
                    {
                        // On a match the adapter is disconnected first, joined with an empty
                        // password and given six seconds before the TCP connect. The break leaves
                        // times below 30, which is how the check after the loop tells a match from
                        // running out of rounds.
                        WiFiConnect.Disconnect(wlanInformation);
                        System.Threading.Thread.Sleep(1000);
                        WiFiConnect.Connect(ssid, wlanInformation, "", 3);
                        System.Threading.Thread.Sleep(1000 * 6);

                        break;
                    }
                }
                System.Threading.Thread.Sleep(2000);
                ssids = WiFiConnect.ScanSSID(wlanInformation);
            }

            if (times >= 30)
            {
                return FunctionHelper.ReturnResult(UpgradeCode.NoFindAP, false);
            }
            return UpgradeFirmware(ip, port,  firmwareInfo);
        }
        /// <summary>
        /// Runs the shared sequence on the already started server and returns either the code of
        /// the first step that fails or UpgradeSuccessfully.
        /// </summary>
        private CommonResultModel Upgrade(int upgradeBaudRate, FirmwareInfoModel firmwareInfo)
        {

            try
            {
                SendUpgradeMessage(UpgradeCode.EnterTestMode);
                // TCP connections use the typed SwitchTestMode call and report the server's own
                // error code. Every other connection sends command 0 and inspects the raw reply
                // bytes.
                if (server.ConnectEntity.GetParas().GetType() == typeof(TCPClientParas))
                {
                    if (!server.SwitchTestMode(new EnterTestModeReq { Action = ActionType.Enter.ToString().ToLower() }, out EnterTestModeRsp rsp, 100, 20, 10))
                    {
                        return FunctionHelper.ReturnResult(server.ErrorCode, false);
                    }
                }
                else
                {
                    if (!server.SendData(0, new EnterTestModeReq { Action = ActionType.Enter.ToString().ToLower() }, out byte[] rsp, 100, 20, 10))
                    {
                        return FunctionHelper.ReturnResult(UpgradeCode.EnterTestModeTimeout, false);
                    }
                    if (rsp == null)
                    {
                        return FunctionHelper.ReturnResult(UpgradeCode.EnterTestModeNoReturn, false);
                    }
                    SendUpgradeProgress(10);
                    SendUpgradeMessage(UpgradeCode.ConfigUpgradeParas);
                    if (rsp.Length <= 5)//旧版固件不需要串口方式
                    {
                        // UpgradeWithWiFi returns from inside this try, so the finally block below
                        // still resets and stops the server on that path.
                        return UpgradeWithWiFi(upgradeBaudRate, firmwareInfo);
                    }
                }
                SendUpgradeProgress(10);

                SendUpgradeMessage(UpgradeCode.ConfigUpgradeParas);
                byte[] fileBytes = GetFileBytes(firmwareInfo.FilePath);
                if (fileBytes == null)
                {
                    return FunctionHelper.ReturnResult(UpgradeCode.ReadFileFailed, false);
                }
                // The device gets the exact byte count and a CRC32 of the whole file before any
                // data is sent, so the bytes streamed below must be the same array.
                ConfigUpgradeParasReq req =
                    new ConfigUpgradeParasReq
                    {
                        Baud = upgradeBaudRate,
                        CRC32 = FileCrcHelper.GetCRC32(fileBytes),
                        Size = fileBytes.Length
                    };
                if (!server.ConfigUpgradeParas(req, out BaseRsp baseRsp, 1, 10, 300))
                {
                    return FunctionHelper.ReturnResult(server.ErrorCode, false);
                }

                SendUpgradeProgress(15);
                // Only serial connections change speed. The new ComPortParas sets only BaudRate,
                // and the 500 ms pause separates the change from the StartUpgrade command that
                // follows.
                if (server.ConnectEntity.GetParas().GetType() == typeof(ComPortParas))
                {
                    server.ConnectEntity.SetParas(new ComPortParas { BaudRate = upgradeBaudRate });
                    System.Threading.Thread.Sleep(500);
                }
                SendUpgradeMessage(UpgradeCode.StartUpgrade);
                if (!server.StartUpgrade(out StartUpgradeRsp startUpgradeRsp, 1, 400, 50))
                {
                    return FunctionHelper.ReturnResult(server.ErrorCode, false);
                }
                SendUpgradeProgress(20);
                SendUpgradeMessage(UpgradeCode.TransUpgradeData);
                // Package size comes from the device's StartUpgrade reply, and GetEveryTransLen
                // picks a default only when that size is -1. Example: a 10000-byte file with
                // 4096-byte packages gives packageCount 10000 / 4096 + 1 = 3, sent as 4096, 4096
                // and 1808 bytes.
                int length = GetEveryTransLen(startUpgradeRsp.Size);
                int timeout = 500;
                int packageCount = Convert.ToInt32(fileBytes.Length / length + 1);
                int currentLen = 0;
                int pre = 0;
                int per = 0;
                for (int i = 1; i <= packageCount; i++)
                {
                    // The first package is sent with 500 in this timing argument and every later
                    // one with 100. Testing for 500 makes the switch happen only once.
                    if (i != 1 && timeout == 500)
                    {
                        timeout = 100;
                    }
                    // Every package but the last is full length. The last one takes what remains
                    // after (i - 1) full packages.
                    currentLen = i == packageCount ? fileBytes.Length - (i - 1) * length : length;
                    if (!server.TransferFile(fileBytes.Skip((i - 1) * length).Take(currentLen).ToArray(), out BaseRsp transFileRsp, 1, timeout, 50))
                    {
                        return FunctionHelper.ReturnResult(server.ErrorCode, false);
                    }
                    // Maps the transfer onto progress 20 to 90. With 100 packages, package 1 gives
                    // 0 and reports nothing, package 2 gives 1 and reports 21, and the last
                    // reports 90. A repeated value is not sent again.
                    per = (int)(((double)i / packageCount) * 70);
                    if (pre != per)
                    {
                        pre = per;
                        SendUpgradeProgress(20 + pre);
                    }
                   
                }
                SendUpgradeMessage(UpgradeCode.EndUpgrade);
                // Ends the transfer, then restarts the device. A false return from either call
                // hands back server.ErrorCode.
                if (!server.EndUpgradeGateway(out BaseRsp endUpgradeRsp, 1, 1000, 300))
                {
                    return FunctionHelper.ReturnResult(server.ErrorCode, false);
                }
                SendUpgradeProgress(95);
                SendUpgradeMessage(UpgradeCode.ResetDevice);

                if (!server.RebootDevice(out BaseRsp resetRsp, 1, 10, 300))
                {
                    return FunctionHelper.ReturnResult(server.ErrorCode, false);
                }
                SendUpgradeProgress(100);
                return FunctionHelper.ReturnResult(UpgradeCode.UpgradeSuccessfully, true);
            }
            finally
            {
                // Runs after every return and any exception, including failed steps and the
                // UpgradeWithWiFi path. It clears the data and frame handlers, then stops the
                // connection, and the next UpgradeFirmware call builds a new server.
                server?.DataHandler.Reset();
                server?.FrameHandler.Reset();
                server?.Stop();
               
            }


        }
       
        /// <summary>
        /// Second command set for devices whose test-mode reply was short: read and check the file,
        /// configure, switch to upgradeBaudRate, start, stream, end and reset the module. It is
        /// reached only from Upgrade's non-TCP branch, and it sets ComPortParas without checking
        /// the connection type.
        /// </summary>
        private CommonResultModel UpgradeWithWiFi( int upgradeBaudRate,  FirmwareInfoModel firmwareInfo)
        {
            byte[] fileBytes = GetFileBytes(firmwareInfo.FilePath);
            if (fileBytes == null)
            {
                return FunctionHelper.ReturnResult(CommonCode.ReadFirmwareFailed, false);
            }
            // An empty file is rejected here, before any configuration command reaches the device.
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
            if (!server.UpgradeConfigParameter(req, out BaseRsp baseRsp, 1, 10, 300))
            {
                return FunctionHelper.ReturnResult(server.ErrorCode, false);
            }
            // The 500 ms pauses on each side of the baud change separate it from the configuration
            // the device has just accepted and from the start command that follows.
            System.Threading.Thread.Sleep(500);

            //设置波特率
            server.ConnectEntity.SetParas(new ComPortParas { BaudRate = upgradeBaudRate });
            System.Threading.Thread.Sleep(500);

            SendUpgradeProgress(15);
            SendUpgradeMessage(UpgradeCode.StartUpgrade);

            if (!server.StartupUpgrade(out BaseRsp startRsp, 1, 400, 50))
            {
                return FunctionHelper.ReturnResult(server.ErrorCode, false);
            }
            SendUpgradeProgress(20);
            SendUpgradeMessage(UpgradeCode.TransUpgradeData);
            // Passing -1 always takes the connection-based default: 4096 bytes on a ComPort entity
            // and 1024 otherwise. Chunking, timeouts and progress then follow the same rules as
            // the loop in Upgrade.
            int length = GetEveryTransLen(-1);
            int timeout = 500;
            int packageCount = Convert.ToInt32(fileBytes.Length / length + 1);
            int currentLen = 0;
            int pre = 0;
            int per = 0;
            for (int i = 1; i <= packageCount; i++)
            {
                if (i != 1 && timeout == 500)
                {

                    timeout = 100;
                }
                
                currentLen = i == packageCount ? fileBytes.Length - (i - 1) * length : length;
                if (!server.Upgrade(fileBytes.Skip((i - 1) * length).Take(currentLen).ToArray(), out BaseRsp transFileRsp, 1, timeout, 50))
                {
                    return FunctionHelper.ReturnResult(server.ErrorCode, false);
                }
                per = (int)(((double)i / packageCount) * 70);
                if (pre != per)
                {
                    pre = per;
                    SendUpgradeProgress(20 + pre);
                }
                
            }
            SendUpgradeMessage(UpgradeCode.EndUpgrade);
            if (!server.EndUpgrade(out BaseRsp endUpgradeRsp, 1, 1000, 300))
            {
                return FunctionHelper.ReturnResult(server.ErrorCode, false);
            }
            SendUpgradeProgress(95);
            SendUpgradeMessage(UpgradeCode.ResetDevice);
           
            // ResetModule has no reply output. It returns false, with its own error code, when the
            // reset reply is absent or is not a success.
            if ( !server.ResetModule(1,10,300))
            {
                return FunctionHelper.ReturnResult(server.ErrorCode, false);
            }
            SendUpgradeProgress(100);
            return FunctionHelper.ReturnResult(UpgradeCode.UpgradeSuccessfully, true);
        }

        /// <summary>
        /// Returns the raw file unless isWithCheck is true. In that case it appends a 4-byte
        /// trailer holding the sum of all byte values, low byte first, so the result is four bytes
        /// longer.
        /// </summary>
        private byte[] GetFileBytes(string path, bool isWithCheck = false)
        {
            byte[] fileBytes = ReadFile(path);
            if (!isWithCheck)
            {
                return fileBytes;
            }
            int sum = 0;
            fileBytes.ToList().ForEach(p => { sum += p; });
            int crc = Convert.ToInt32(sum % 4294967296);
            byte[] newFileBytes = new byte[fileBytes.Length + 4];
            Array.Copy(fileBytes, newFileBytes, fileBytes.Length);
            newFileBytes[fileBytes.Length] = (byte)(crc & 0xFF);
            newFileBytes[fileBytes.Length + 1] = (byte)((crc & 0xFF00) >> 8);
            newFileBytes[fileBytes.Length + 2] = (byte)((crc & 0xFF0000) >> 16);
            newFileBytes[fileBytes.Length + 3] = (byte)((crc & 0xFF000000) >> 24);
            return newFileBytes;
        }
        /// <summary>
        /// Loads the whole file into an array sized from the stream length. A file that cannot be
        /// opened throws from the FileStream constructor instead of returning null, and the finally
        /// block closes the stream whether or not Read throws.
        /// </summary>
        private byte[] ReadFile(string path)
        {
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                return bytes;
            }
            finally
            {
                fs.Close();
                fs.Dispose();
                fs = null;
            }
            
        }
        /// <summary>
        /// Returns len unchanged unless it is -1. The default depends on the connection entity's
        /// runtime class name compared with "ComPort", so a class with any other name gets 1024.
        /// </summary>
        private int GetEveryTransLen(int len)
        {
            if (len != -1)
            {
                return len;
            }
            if (server.ConnectEntity.GetType().Name == "ComPort")
            {
                return 4096;
            }
            else
            {
                return 1024;
            }
        }

    }
}
