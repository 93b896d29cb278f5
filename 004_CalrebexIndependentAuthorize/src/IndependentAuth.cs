/*
 * Runs chip authorization at a production station: an AuthInit_* call fetches and caches
 * work-order, token and craft-line data from the cloud library and builds a communication server
 * over serial port, TCP or adb. After that, Auth (authorization stations) or AuthCheck (other
 * stations) is called once per serial number. Both start the server and switch the device into
 * test mode for the token type, then open a cloud station record through ResetStation. They then
 * hand the device to a protocol-specific business class, commit the outcome with
 * CommitStationStatus and stop the server. State is shared through m_info, Server, m_requestId and
 * m_comlog, so an init call must succeed before Auth or AuthCheck can work. Failures go through
 * Error, which stores a code and localized text, raises a progress event and returns false for
 * GetErrorCode to read back.
 */
using System;
using Calrebex.IndependentAuthorize.Event;
using Calrebex.IndependentAuthorize.MessageCodes;
using Calrebex.Module;
using Calrebex.IndependentAuthorize.ComServer.Model.WiFi;
using Calrebex.IndependentAuthorize.ComServer.Model.Bluetooth;
using Calrebex.IndependentAuthorize.ErrorCode;
using Calrebex.IndependentAuthorize.ComServer.Model.Zigbee;
using CalrebexCloudIfLib;
using Calrebex.Util;
using Calrebex.Model;
using ICommunicationServer = Calrebex.Module.ICommunicationServer;
using System.Linq;
using Calrebex.IndependentAuthorize.WiFi;
using Calrebex.IndependentAuthorize.Android;
using Calrebex.IndependentAuthorize.Linux;
using System.Threading;

namespace Calrebex.IndependentAuthorize
{
    /// <summary>
    /// 芯片授权处理类
    /// </summary>
    public class IndependentAuth
    {
        /// <summary>
        /// String values compared with m_info.m_tokenInfo.type to pick the server class and
        /// test-mode flow. WiFi, Zigbee, TY_SMESH and Bluetooth have branches; GPRS, NB_IOT and any
        /// other value fall into the undefined-token-type error wherever the type is checked.
        /// </summary>
        public static class TokenType
        {
            public static readonly string WiFi = "wifi";
            public static readonly string Zigbee = "zigbee";
           public static readonly string Bluetooth = "bluetooth";
            public static readonly string GPRS = "gprs";
            /// <summary>
            /// Handled everywhere exactly like Zigbee: the same server class, the same
            /// channel-number test-mode request and ZigbeeAuthBLL.
            /// </summary>
            public static readonly string TY_SMESH = "ty-smesh";
            public static readonly string NB_IOT = "nbIot";
        }

        private string m_sn = "";
        /// <summary>
        /// Set only by SetRequestId with a non-empty id and never cleared in this class; while
        /// true, ResetStation and CommitStationStatus return true without calling the cloud.
        /// </summary>
        private bool m_passStationReset = false;
        /// <summary>
        /// Request id of the current cloud station record: filled by SetRequestId or a successful
        /// ResetStation, handed to each business class and to StationStatusCommit, and cleared
        /// after a successful commit or a failed reset.
        /// </summary>
        private string m_requestId = "";
        protected ICommunicationServer Server;
        /// <summary>
        /// Set from the token's amount in GetWorkOrderInfo; stays -1 until a token lookup succeeds.
        /// </summary>
        public int TotalAmount { get; set; } = -1; //请求失败返回-1
        /// <summary>
        /// Updated by CommitStationStatus from the commit response, and set back to -1 when a
        /// commit fails.
        /// </summary>
        public int UsedAmount { get; set; } = -1; //请求失败返回-1
        /// <summary>
        /// Cache flag for GetWorkOrderInfo, set only after all three cloud calls and the
        /// station-code check succeed.
        /// </summary>
        private bool m_bHasGotWorkOrderInfo = false;

        /// <summary>
        /// Traffic trace built by the RegisterServerLog handler; cleared at the start of each init
        /// and run, and written to the log when a run fails or throws.
        /// </summary>
        public string m_comlog = "";
        /// <summary>
        /// Context handed to every business class built in Auth and AuthCheck; holds language,
        /// token info, work order, station code, craft-line nodes, adb mode and the last error code
        /// and text.
        /// </summary>
        private Info m_info = new Info();
        /// <summary>
        /// Set in IsStationCodeExist when the matching craft-line node's programs value is "auth";
        /// Auth requires it true and AuthCheck requires it false.
        /// </summary>
        private bool m_isAuthStation = false; // 授权工站：使用测试指令，获取真实的mac、uuid、license等信息，授权码授权成功
                                              // 非授权工站/复核 ：软件有授权工站才能使用的业务逻辑处理，只是读取现有授权情况，不主动重新授权。例如 wifi测试联网等

        public event ProgressEventHandler progressEvent;

        /// <summary>
        /// 发送message
        /// </summary>
        /// <param name="code"></param>
        /// <param name="progress"></param>
        private void SendProgressMessage(int code, int progress = 0)
        {
            // Fills the shared public messageArgs object in place instead of creating new args,
            // with the text taken from GetMsg in the current language; nothing is built when no
            // handler is attached.
            if (progressEvent == null)
            {
                return;
            }
            messageArgs.Code = code;
            messageArgs.Progress = progress;
            messageArgs.Message = GetMsg(code);
            progressEvent(null, messageArgs);
        }
        /// <summary>
        /// Forwarding handler attached to each business class's progressEvent so its messages reach
        /// this class's subscribers; the sender is passed on as null.
        /// </summary>
        protected void SendProgressMessage(object sender, ProgressEventArgs e)
        {
            progressEvent?.Invoke(null, e);
        }
        /// <summary>
        /// Public and reused by every int-coded progress message, so its fields always hold the
        /// latest code, progress and text.
        /// </summary>
        public ProgressEventArgs messageArgs = new ProgressEventArgs();

        /// <summary>
        /// 获取返回/进度消息
        /// </summary>
        /// <param name="code"></param>
        public string GetMsg(int code)
        {
            // Any language value other than "zh" selects English; m_info.m_lang changes only
            // through SetLanguage.
            return MessageCode.GetMsg(code, m_info.m_lang == "zh" ? LANGUAGE.CHINESE : LANGUAGE.ENGLISH);
        }

        /// <summary>
        /// 登陆云平台（独立授权时使用）
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="passWord">密码</param>
        /// <returns></returns>
        public bool Login(string userName, string passWord)
        {
            // On failure the cloud error code and message go through Error, so the caller gets
            // false and a progress event carries the text.
            CalrebexCloudIfLib.UserLoginRspParas result = CalrebexCloudIfLib.CalrebexCloudIf.UserLogin(new CalrebexCloudIfLib.UserLoginReqParas { username = userName, password = passWord }, "1.0");
            if (result.success)
                return true;
            else
            {
                return Error(result.errorCode, result.errorMsg);
            }

        }
        /// <summary>
        /// 串口授权初始化
        /// </summary>
        /// <param name="portName">串口号</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="workOrder">订单号</param>
        /// <param name="stationCode">工站代码</param>
        /// <returns></returns>
        public bool AuthInit_SerialPort(string workOrder, string portName, int baudRate, string stationCode)
        {
            // Clears the previous error and traffic log so GetErrorCode and m_comlog reflect only
            // this initialization.
            m_info.m_errCode = m_info.m_errMsg = m_comlog = "";
            try
            {
                //获取订单信息
                if (!this.GetWorkOrderInfo(workOrder, stationCode))
                {
                    return false;
                }

                //串口初始化
                if (!this.SerialPortConnect(portName, baudRate))
                {
                    return false;
                }

                //判断指定的串口号是否被占用
                if (IsPortOccupied(portName) == true)
                {
                    return Error(E_IndependAuth.COMMON_COMPORT_OCCUPIED, "");
                }


                // Progress 5 marks a finished initialization; Auth and AuthCheck continue from 10
                // and end at 100.
                SendProgressMessage(CommonMsgCode.SerialPortInitOK, 5);

                // Hooks the traffic logger onto the server just built; each init call builds a new
                // server and hooks a new handler to it.
                this.RegisterServerLog();

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from the cloud calls or server construction are logged together with
                // the traffic gathered so far, then turned into a false return carrying the
                // exception message.
                CalrebexLogHelper.Write(m_comlog + ex.Message + ex.StackTrace);
                return Error(E_IndependAuth.COMMON_EXCEPTION, ex.Message);
            }
        }

        /// <summary>
        /// 网口授权初始化
        /// </summary>
        /// <param name="IP">IP地址</param>
        /// <param name="port">端口</param>
        /// <param name="workOrder">订单号</param>
        /// <param name="stationCode">工站代码</param>
        /// <returns></returns>
        public bool AuthInit_TCP(string workOrder, string IP, int port, string stationCode)
        {
            m_info.m_errCode = m_info.m_errMsg = m_comlog = "";
            try
            {
                //获取订单信息
                if (!this.GetWorkOrderInfo(workOrder, stationCode))
                {
                    return false;
                }

                //网口初始化
                if (!this.TCPClientConnect(IP, port))
                {
                    return false;
                }

                SendProgressMessage(CommonMsgCode.TCPInitOK, 5);
                this.RegisterServerLog();

                return true;
            }
            catch (Exception ex)
            {
                CalrebexLogHelper.Write(m_comlog + ex.Message + ex.StackTrace);
                return Error(E_IndependAuth.COMMON_EXCEPTION, ex.Message);
            }
        }

        /// <summary>
        /// adb模式下授权初始化（适用于linux和安卓系统进行授权）
        /// </summary>
        /// <param name="workOrder">订单号</param>
        /// <param name="stationCode">工站代码</param>
        /// <param name="useAdbTcp">是否使用adb tcp方式进行授权。安卓系统下需设置为true，Linux下可设置为false</param>
        /// <returns></returns>
        public bool AuthInit_Adb(string workOrder, string stationCode, bool useAdbTcp = true)
        {
            m_info.m_errCode = m_info.m_errMsg = m_comlog = "";
            // Stored before anything else because Auth and AuthCheck read it later to decide
            // whether to verify the adb device link first.
            m_info.useAdbTcp = useAdbTcp;
            try
            {
                //获取订单信息
                if (!this.GetWorkOrderInfo(workOrder, stationCode))
                {
                    return false;
                }

                //Adb初始化
                if (!this.AdbConnect())
                {
                    return false;
                }

                this.RegisterServerLog();
                SendProgressMessage(CommonMsgCode.ADBInitOK, 5);
                return true;
            }
            catch (Exception ex)
            {
                CalrebexLogHelper.Write(m_comlog + ex.Message + ex.StackTrace);
                return Error(E_IndependAuth.COMMON_EXCEPTION, ex.Message);
            }
        }

        /// <summary>
        /// 执行授权（授权工站使用）
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public bool Auth(string sn)
        {
            // The role flag is only set during GetWorkOrderInfo, so without a successful init this
            // returns the not-auth-station error; the error fields are cleared only after this
            // check.
            if (!m_isAuthStation)
            {
                return Error(E_IndependAuth.COMMON_IS_NOT_AUTH_STATION, "");
            }

            SendProgressMessage(CommonMsgCode.AuthStart, 10);
            m_info.m_errCode = m_info.m_errMsg = "";
            m_comlog = "";
            try
            {
                bool result = false;
                // In adb mode the device link is verified with the same port pair that AdbConnect
                // gave to AdbInit; a lost link is reported with the server-start error code.
                if (m_info.useAdbTcp && !ComServer.Adb.AdbFuncBase.IsConnectDevice(22222, 22221))
                {
                    return Error(E_IndependAuth.COMMON_SERVER_START_FAIL, "");
                }

                // dynamic lets the SwitchTestMode and m_Protocol calls below bind at run time to
                // whichever server class matches the token type; for a type outside the branches
                // it is null but is not used.
                dynamic com = GetComServer();

                // 这里再次启动ComServer，是为了兼容旧版非独立授权工具中commServer被stop的情况
                if (!Server.Start())
                {
                    return Error(E_IndependAuth.COMMON_SERVER_START_FAIL, "");
                }

                // Each branch keeps the same order: enter test mode, open the cloud station
                // record, then run the business class. A failure in either of the first two steps
                // stops the server and returns before any commit.
                if (m_info.m_tokenInfo.type == TokenType.WiFi)
                {
                    ComServer.Model.WiFi.EnterTestModeRsp rsp;
                    if (com.SwitchTestMode(out rsp) == false)
                    {
                        Server?.Stop();
                        return Error(E_IndependAuth.COMMON_ENTER_TEST_MODE_FAIL, "");
                    }

                    // Because it follows the test-mode switch, a device that fails to enter test
                    // mode never opens a cloud station record.
                    if (!ResetStation(sn))
                    {
                        Server?.Stop();
                        return false;
                    }

                    // The protocol reported by the WiFi server after test mode picks the business
                    // class; assigning it to object lets the switch compare against the enum
                    // constants as constant patterns.
                    object protocalType = com.m_Protocol;
                    switch (protocalType)
                    {
                        case WiFiProtocolType.MQTT:
                            WiFiAuthBLL blll = new WiFiAuthBLL(com, m_info, m_requestId);
                            blll.progressEvent += SendProgressMessage;
                            result = blll.WiFiAuth(sn);
                            break;
                        case WiFiProtocolType.LwIP:
                            AndroidAuthBLL bllA = new AndroidAuthBLL(com, m_info, m_requestId);
                            bllA.progressEvent += SendProgressMessage;
                            result = bllA.AndroidAuth(sn);
                            break;
                        case WiFiProtocolType.LinuxLwIP:
                            LinuxAuthBLL bllL = new LinuxAuthBLL(com, m_info, m_requestId);
                            bllL.progressEvent += SendProgressMessage;
                            result = bllL.LinuxAuth(sn);
                            break;
                        // Any other protocol stops the server and returns without committing a
                        // station status.
                        default:
                            Server?.Stop();
                            return Error(E_IndependAuth.COMMON_ENTER_TEST_MODE_RETURN_INVALID_DEVICE_TYPE, "");
                    }
                }
                else if (m_info.m_tokenInfo.type == TokenType.Bluetooth)
                {
                    // The Bluetooth test-mode response is kept and passed on to BleAuth, unlike
                    // the WiFi branch where the response is not used afterwards.
                    ComServer.Model.Bluetooth.EnterTestModeRsp rsp;
                    if (com.SwitchTestMode(out rsp) == false)
                    {
                        Server?.Stop();
                        return Error(E_IndependAuth.COMMON_ENTER_TEST_MODE_FAIL, "");
                    }

                    if (!ResetStation(sn))
                    {
                        Server?.Stop();
                        return false;
                    }
                    

                    Calrebex.IndependentAuthorize.Bluetooth.BluetoothAuthBLL bll = new Calrebex.IndependentAuthorize.Bluetooth.BluetoothAuthBLL(com, m_info, m_requestId);
                    bll.progressEvent += SendProgressMessage;
                    result = bll.BleAuth(sn, rsp);

                }
                else if (m_info.m_tokenInfo.type == TokenType.Zigbee || m_info.m_tokenInfo.type == TokenType.TY_SMESH)
                {
                    // Zigbee and TY_SMESH enter test mode with a request carrying the default
                    // channel number from m_info.
                    ComServer.Model.Zigbee.EnterTestModeReq req = new ComServer.Model.Zigbee.EnterTestModeReq();
                    req.ChannelNumber = m_info.m_defaultZigbeeChannelNum;

                    ComServer.Model.Zigbee.EnterTestModeRsp rsp;
                    if (com.SwitchTestMode(req, out rsp) == false)
                    {
                        Server?.Stop();
                        return Error(E_IndependAuth.COMMON_ENTER_TEST_MODE_FAIL, "");
                    }

                    if (!ResetStation(sn))
                    {
                        Server?.Stop();
                        return false;
                    }
                    Calrebex.IndependentAuthorize.Zigbee.ZigbeeAuthBLL bll = new Calrebex.IndependentAuthorize.Zigbee.ZigbeeAuthBLL(com, m_info, m_requestId);
                    bll.progressEvent += SendProgressMessage;
                    result = bll.ZigbeeAuth(sn);
                }
                else
                {
                    // An unknown type still reaches the commit below with result false, so a
                    // failed status is reported; if that commit also fails, its error code
                    // replaces this one.
                    result = false;
                    Error(E_IndependAuth.COMMON_UNDEFINED_TOKEN_TYPE, " : " + m_info.m_tokenInfo.type);
                }

                // The commit runs for both outcomes, sending status 0 on failure, and happens
                // before the server is stopped.
                var isCommitStationStatus = this.CommitStationStatus(sn, result);
                Server?.Stop();
                // True only when both the device run and the commit succeeded; a run that passed
                // with a failed commit returns false with the commit's error code.
                if ((result && isCommitStationStatus))
                {
                    SendProgressMessage(CommonMsgCode.CommitStationStatusOK, 100);
                }
                // The traffic log is written only for failed runs; exceptions are logged with
                // their stack trace in the catch block instead.
                if (!result)
                {
                    CalrebexLogHelper.Write(m_comlog);
                }

                return (result && isCommitStationStatus);
            }
            catch (Exception ex)
            {
                // Exceptions stop the server without committing a station status.
                CalrebexLogHelper.Write(m_comlog + ex.Message + ex.StackTrace);
                Server?.Stop();
                return Error(E_IndependAuth.COMMON_EXCEPTION, ex.Message);
            }
        }

        /// <summary>
        /// 执行授权检测（非授权工站使用，不重新授权）( 独立授权3.0后, U2检测工站, STEP1授权工站)
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public bool AuthCheck(string sn)
        {
            // Counterpart of Auth for stations that only read the existing authorization. Since
            // both methods test the same flag oppositely, each station can run exactly one of
            // them.
            if (m_isAuthStation)
            {
                return Error(E_IndependAuth.COMMON_IS_AUTH_STATION_CAN_NOT_DO_AUTH_CHECK, "");
            }

            SendProgressMessage(CommonMsgCode.AuthCheckStart, 10);
            m_info.m_errCode = m_info.m_errMsg = "";
            m_comlog = "";
            try
            {
                bool result = false;

                if (m_info.useAdbTcp && !ComServer.Adb.AdbFuncBase.IsConnectDevice(22222, 22221))
                {
                    return Error(E_IndependAuth.COMMON_SERVER_START_FAIL, "");
                }

                dynamic com = GetComServer();
                // 这里再次启动ComServer，是为了兼容旧版非独立授权工具中commServer被stop的情况
                if (!com.Start())
                {
                    return Error(E_IndependAuth.COMMON_SERVER_START_FAIL, "");
                }

                if (m_info.m_tokenInfo.type == TokenType.WiFi)
                {
                    ComServer.Model.WiFi.EnterTestModeRsp rsp;
                    if (com.SwitchTestMode(out rsp) == false)
                    {
                        Server?.Stop();
                        return Error(E_IndependAuth.COMMON_ENTER_TEST_MODE_FAIL, "");
                    }

                    if (!ResetStation(sn))
                    {
                        Server?.Stop();
                        return false;
                    }

                    // Same protocol selection and business classes as in Auth, but calling their
                    // check methods, which do not authorize again.
                    object protocalType = com.m_Protocol;
                    switch (protocalType)
                    {
                        case WiFiProtocolType.MQTT:
                            WiFiAuthBLL blll = new WiFiAuthBLL(com, m_info, m_requestId);
                            blll.progressEvent += SendProgressMessage;
                            result = blll.WiFiAuthCheck(sn);
                            break;
                        case WiFiProtocolType.LwIP:
                            AndroidAuthBLL bllA = new AndroidAuthBLL(com, m_info, m_requestId);
                            bllA.progressEvent += SendProgressMessage;
                            result = bllA.AndroidAuthCheck(sn);
                            break;
                        case WiFiProtocolType.LinuxLwIP:
                            LinuxAuthBLL bllL = new LinuxAuthBLL(com, m_info, m_requestId);
                            bllL.progressEvent += SendProgressMessage;
                            result = bllL.LinuxAuthCheck(sn);
                            break;
                        default:
                            Server?.Stop();
                            return Error(E_IndependAuth.COMMON_ENTER_TEST_MODE_RETURN_INVALID_DEVICE_TYPE, "");
                    }
                }
                else if (m_info.m_tokenInfo.type == TokenType.Bluetooth)
                {
                    ComServer.Model.Bluetooth.EnterTestModeRsp rsp;
                    if (com.SwitchTestMode(out rsp) == false)
                    {
                        Server?.Stop();
                        return Error(E_IndependAuth.COMMON_ENTER_TEST_MODE_FAIL, "");
                    }

                    if (!ResetStation(sn))
                    {
                        Server?.Stop();
                        return false;
                    }

                    Calrebex.IndependentAuthorize.Bluetooth.BluetoothAuthBLL bll = new Calrebex.IndependentAuthorize.Bluetooth.BluetoothAuthBLL(com, m_info, m_requestId);
                    bll.progressEvent += SendProgressMessage;
                    result = bll.BleAuthCheck(sn, rsp);

                }
                else if (m_info.m_tokenInfo.type == TokenType.Zigbee || m_info.m_tokenInfo.type == TokenType.TY_SMESH)
                {
                    ComServer.Model.Zigbee.EnterTestModeReq req = new ComServer.Model.Zigbee.EnterTestModeReq();
                    req.ChannelNumber = m_info.m_defaultZigbeeChannelNum;

                    ComServer.Model.Zigbee.EnterTestModeRsp rsp;
                    if (com.SwitchTestMode(req, out rsp) == false)
                    {
                        Server?.Stop();
                        return Error(E_IndependAuth.COMMON_ENTER_TEST_MODE_FAIL, "");
                    }

                    if (!ResetStation(sn))
                    {
                        Server?.Stop();
                        return false;
                    }
                    Calrebex.IndependentAuthorize.Zigbee.ZigbeeAuthBLL bll = new Calrebex.IndependentAuthorize.Zigbee.ZigbeeAuthBLL(com, m_info, m_requestId);
                    bll.progressEvent += SendProgressMessage;
                    result = bll.ZigbeeAuthCheck(sn);
                }
                else
                {
                    result = false;
                    Error(E_IndependAuth.COMMON_UNDEFINED_TOKEN_TYPE, " : " + m_info.m_tokenInfo.type);
                }

                // As in Auth, the status is committed for both outcomes before the server is
                // stopped.
                var isCommitStationStatus = this.CommitStationStatus(sn, result);
                Server?.Stop();
                if ((result && isCommitStationStatus))
                {
                    SendProgressMessage(CommonMsgCode.CommitStationStatusOK, 100);
                }

                if (!result)
                {
                    CalrebexLogHelper.Write(m_comlog);
                }
                return (result && isCommitStationStatus);
            }
            catch (Exception ex)
            {
                CalrebexLogHelper.Write(m_comlog + ex.Message + ex.StackTrace);
                Server?.Stop();
                return Error(E_IndependAuth.COMMON_EXCEPTION, ex.Message);
            }
        }

        /// <summary>
        /// 将通信日志显示在窗体上
        /// </summary>
        private void RegisterServerLog()
        {
            // Without a built server there is nothing to subscribe to, so m_comlog stays empty.
            if (Server == null)
            {
                return;
            }
            // The anonymous handler is never removed. Each SEND or RECEIVE frame becomes one hex
            // line in m_comlog, and other operation types are ignored.
            Server.ServerLogEvent += delegate (object s, Model.ComLogInfo info)
            {
                string tag = "";
                switch (info.OpType)
                {
                    case OperateType.SEND:
                        tag = "SEND";
                        break;
                    case OperateType.RECEIVE:
                        tag = "RECEIVE";
                        break;
                    default:
                        return;
                }
                var line = CommunicationHelper.ConvertByteToHexString(info.Data, -1, " ");
                // Each line reads "[thread id:system time] SEND：<hex>" ending in CRLF; the thread
                // id helps tell apart frames logged from different threads.
                var prefix = "[" + Thread.CurrentThread.ManagedThreadId + ":" + CalrebexLogHelper.GetSystemTime() + "] ";
                m_comlog += prefix + string.Format("{0}：{1}", tag, line).Trim() + "\r\n";
            };
        }

        /// <summary>
        /// 所需工序  资产标签测试工站:STEP:SP12;其它授权工站：STEP:SP10
        /// 提供requestId , 流程上不需要授权检测
        /// </summary>
        /// <param name="requestId"></param>
        public void SetRequestId(string requestId)
        {
            // A null or empty id is ignored and leaves any earlier id and flag unchanged. A
            // non-empty id makes ResetStation and CommitStationStatus skip the cloud for the rest
            // of this instance's use.
            if (string.IsNullOrEmpty(requestId) == false)
            {
                m_requestId = requestId;
                m_passStationReset = true;
            }
        }

        /// <summary>
        /// 获取授权失败错误码及错误信息
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMsg"></param>
        public void GetErrorCode(ref string errorCode, ref string errorMsg)
        {
            // Returns what the most recent Error call stored. The init and run methods clear both
            // values at their start, except that Auth and AuthCheck check the station role before
            // clearing.
            errorCode = m_info.m_errCode;
            errorMsg = m_info.m_errMsg;
        }

        /// <summary>
        /// 工站测试开始
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        private bool ResetStation(string sn)
        {
            // With a request id supplied through SetRequestId, no cloud reset is made and that id
            // is used as is.
            if (m_passStationReset == true)
            {
                return true;
            }

            // Opens a station record for this serial number under the cached work order and
            // station code; the returned request id links the later commit to it.
            CalrebexCloudIfLib.StationResetRsp result = CalrebexCloudIfLib.CalrebexCloudIf.StationReset(new CalrebexCloudIfLib.StationResetReq
            {
                sn = sn,
                orderCode = m_info.m_workOrder,
                stationCode = m_info.m_stationCode
            }, "1.0");
            if (result.success)
            {
                m_requestId = result.result.requestId;
                return true;
            }
            else
            {
                // Cleared on failure so no earlier id carries into the commit.
                m_requestId = "";
                return Error(result.errorCode, result.errorMsg);
            }
        }

        /// <summary>
        /// 提交工站结果
        /// </summary>
        /// <param name="sn"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool CommitStationStatus(string sn, bool result)
        {
            if (m_passStationReset == true)
            {
                return true;
            }

            // status is 1 for a passed run and 0 for a failed one, sent with the request id from
            // ResetStation or SetRequestId.
            StationStatusCommitRsp res = CalrebexCloudIfLib.CalrebexCloudIf.StationStatusCommit(new StationStatusCommitReq
            {
                sn = sn,
                orderCode = m_info.m_workOrder,
                stationCode = m_info.m_stationCode,
                status = result ? 1 : 0,
                requestId = m_requestId
            }, "1.0");
            if (!res.success)
            {
                UsedAmount = -1;
                return Error(res.errorCode, res.errorMsg);
            }
            // The integer in the response becomes UsedAmount; the request id is cleared only here,
            // so a failed commit keeps it.
            UsedAmount = res.result;
            m_requestId = "";
            return true;
        }

        /// <summary>
        /// 获取订单信息
        /// </summary>
        /// <param name="workOrder">订单号</param>
        /// <param name="stationCode">工站代码</param>
        /// <returns></returns>
        public bool GetWorkOrderInfo(string workOrder, string stationCode)
        {
            // The cache is hit only when the last fetch completed and both the order and station
            // code match. Otherwise the flag is dropped first, so a failure partway through leaves
            // no cache marked valid.
            if (m_bHasGotWorkOrderInfo && workOrder == m_info.m_workOrder && stationCode == m_info.m_stationCode)
            {
                return true;
            }
            m_bHasGotWorkOrderInfo = false;
            // Three cloud calls run in order: the order yields a tokenId, the token yields the
            // type and amount, and the craft line yields the station nodes. Any failure returns at
            // once.
            CalrebexCloudIfLib.GetWorkOrderInfoRsp res = CalrebexCloudIfLib.CalrebexCloudIf.GetWorkOrderInfo(new CalrebexCloudIfLib.GetWorkOrderInfoReq { orderCode = workOrder }, "1.0");
            if (!res.success)
            {
                return Error(res.errorCode, res.errorMsg);
            }

            CalrebexCloudIfLib.GetTokenInfoRspParas res_token = CalrebexCloudIfLib.CalrebexCloudIf.GetTokenInfo(new CalrebexCloudIfLib.GetTokenInfoReqParas { tokenId = res.result.tokenId }, "1.0");
            if (!res_token.success)
            {
                return Error(res_token.errorCode, "");
            }
            // Only orders whose token production way is "NON_FIRMWARE" are accepted for this flow.
            if (res_token.result.productionWay != "NON_FIRMWARE")
            {
                return Error(E_IndependAuth.COMMON_WORKORDER_NOT_SUPPORT_INDEPENDENT_AUTH, "");
            }

            // Token info and TotalAmount are stored before the craft-line check, so a rejected
            // station code still updates them while the cache flag stays false.
            TotalAmount = res_token.result.amount;
            m_info.m_tokenInfo = res_token.result; // 订单信息中获取 tokenId, requestId

            // 获取工单对应的固件代码, 主要是为了获取主固件代码编译检测的平台
            GetCraftLineRsp result_craft = CalrebexCloudIfLib.CalrebexCloudIf.GetCraftLine(new GetCraftLineReq { orderCode = workOrder }, "2.0");
            if (!result_craft.success)
            {
                return Error(result_craft.errorCode, result_craft.errorMsg);
            }
            // When the code is found this also sets m_isAuthStation and m_info.m_stationCode.
            if (!IsStationCodeExist(stationCode, result_craft))
            {
                return Error(E_IndependAuth.COMMON_INVALIDA_STATION_CODE, "StationCode=" + stationCode);
            }
            m_info.m_CraftLineNodes = result_craft.result;

            m_bHasGotWorkOrderInfo = true;

            // Stored last, so the cache comparison on the next call and the cloud reset and commit
            // requests use it.
            m_info.m_workOrder = workOrder;
            return true;
        }

        /// <summary>
        /// 判断工站代码是否订单对应的允许执行授权工序的一个工站code
        /// </summary>
        /// <param name="CraftLineRsp"></param>
        /// <returns></returns>
        private bool IsStationCodeExist(string stationCode, GetCraftLineRsp CraftLineRsp)
        {
            // Linear scan in which the first node with a matching code decides the station role. A
            // missing code returns false and leaves the previous role and station code unchanged.
            for (int i = 0; i < CraftLineRsp.result.nodeList.Count(); i++)
            {
                if (CraftLineRsp.result.nodeList[i].code == stationCode)
                {
                    m_isAuthStation = CraftLineRsp.result.nodeList[i].programs == "auth" ;
                    m_info.m_stationCode = stationCode;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 串口连接
        /// </summary>
        /// <returns></returns>
        public bool SerialPortConnect(string portName, int baudRate)
        {
            // The builder carries the port settings, and the token type cached by GetWorkOrderInfo
            // picks the server class, so this must run after that method succeeds.
            CommunicationServerBuilder builder = new CommunicationServerBuilder();
            ComPortParas serialPortParas = new ComPortParas { PortName = portName, BaudRate = baudRate };
            builder.UseSerialPort(serialPortParas);

            if (m_info.m_tokenInfo.type == TokenType.WiFi)
            {
                Server = builder.Build<ComServer.WiFi.CalrebexWiFiComServer>();
                if (Server == null)
                {
                    return Error(E_IndependAuth.COMMON_BUILD_COM_SERVER_ERROR, "");
                }
            }
            else if (m_info.m_tokenInfo.type == TokenType.Zigbee || m_info.m_tokenInfo.type == TokenType.TY_SMESH)
            {
                Server = builder.Build<ComServer.Zigbee.ZigbeeComServer>();
                if (Server == null)
                {
                    return Error(E_IndependAuth.COMMON_BUILD_COM_SERVER_ERROR, "");
                }
                // The caller's baud rate is overwritten on the same parameter object and pushed to
                // the built server's connection, so it is ignored for Zigbee and TY_SMESH.
                serialPortParas.BaudRate = 115200;
                Server.ConnectEntity.SetParas(serialPortParas);  // zigbee模块的串口波特率要设置为115200才能进行通信
            }
            else if (m_info.m_tokenInfo.type == TokenType.Bluetooth)
            {
                Server = builder.Build<ComServer.Bluetooth.CalrebexBluetoothComServer>();
                if (Server == null)
                {
                    return Error(E_IndependAuth.COMMON_BUILD_COM_SERVER_ERROR, "");
                }
            }
            else
            {
                // GPRS, NB_IOT or any other type builds no server, and Server keeps its previous
                // value.
                return Error(E_IndependAuth.COMMON_UNDEFINED_TOKEN_TYPE, string.Format(" Token type:{0}", m_info.m_tokenInfo.type));
            }
            return true;
        }

        /// <summary>
        ///  网口建立连接(如Android、Linux系统,需要构造对应的server)
        /// </summary>
        /// <returns></returns>
        public bool TCPClientConnect(string IP, int port)
        {
            // Same type-based server selection as SerialPortConnect, over a TCP client and without
            // the Zigbee baud-rate override.
            CommunicationServerBuilder builder = new CommunicationServerBuilder();
            TCPClientParas TcpClientParas = new TCPClientParas { HostName = IP, Port = port };
            builder.UseTCPClient(TcpClientParas);

            if (m_info.m_tokenInfo.type == TokenType.WiFi)
            {
                Server = builder.Build<ComServer.WiFi.CalrebexWiFiComServer>();
                if (Server == null)
                {
                    return Error(E_IndependAuth.COMMON_BUILD_COM_SERVER_ERROR, "");
                }
            }
            else if (m_info.m_tokenInfo.type == TokenType.Zigbee || m_info.m_tokenInfo.type == TokenType.TY_SMESH)
            {
                Server = builder.Build<ComServer.Zigbee.ZigbeeComServer>();
                if (Server == null)
                {
                    return Error(E_IndependAuth.COMMON_BUILD_COM_SERVER_ERROR, "");
                }
            }
            else if (m_info.m_tokenInfo.type == TokenType.Bluetooth)
            {
                Server = builder.Build<ComServer.Bluetooth.CalrebexBluetoothComServer>();
                if (Server == null)
                {
                    return Error(E_IndependAuth.COMMON_BUILD_COM_SERVER_ERROR, "");
                }
            }
            else
            {
                return Error(E_IndependAuth.COMMON_UNDEFINED_TOKEN_TYPE, string.Format(" Token type:{0}", m_info.m_tokenInfo.type));
            }

            return true;
        }

        /// <summary>
        ///  网口建立连接(Android、Linux系统,需要构造对应的server)
        /// </summary>
        /// <returns></returns>
        public bool AdbConnect()
        {

            // AdbInit gets the loopback host and a port pair. The TCP client below then connects
            // to the loopback host on the second port, the same pair Auth and AuthCheck check with
            // IsConnectDevice.
            if (!ComServer.Adb.AdbFuncBase.AdbInit("127.0.0.1", 22222, 22221))
            {
                return false;
            }

            CommunicationServerBuilder builder = new CommunicationServerBuilder();
            TCPClientParas TcpClientParas = new TCPClientParas { HostName = "127.0.0.1", Port = 22221 };
            builder.UseTCPClient(TcpClientParas);

            if (m_info.m_tokenInfo.type == TokenType.WiFi)
            {
                Server = builder.Build<ComServer.WiFi.CalrebexWiFiComServer>();
                if (Server == null)
                {
                    return Error(E_IndependAuth.COMMON_BUILD_COM_SERVER_ERROR, "");
                }
            }
            else if (m_info.m_tokenInfo.type == TokenType.Zigbee || m_info.m_tokenInfo.type == TokenType.TY_SMESH)
            {
                Server = builder.Build<ComServer.Zigbee.ZigbeeComServer>();
                if (Server == null)
                {
                    return Error(E_IndependAuth.COMMON_BUILD_COM_SERVER_ERROR, "");
                }
            }
            else if (m_info.m_tokenInfo.type == TokenType.Bluetooth)
            {
                Server = builder.Build<ComServer.Bluetooth.CalrebexBluetoothComServer>();
                if (Server == null)
                {
                    return Error(E_IndependAuth.COMMON_BUILD_COM_SERVER_ERROR, "");
                }
            }
            else
            {
                return Error(E_IndependAuth.COMMON_UNDEFINED_TOKEN_TYPE, string.Format(" Token type:{0}", m_info.m_tokenInfo.type));
            }

            return true;
        }




        /// <summary>
        /// 获取ComServer类型
        /// </summary>
        /// <returns></returns>
        private dynamic GetComServer()
        {
            // Convert.ChangeType returns Server itself when it already is the requested class and
            // throws InvalidCastException otherwise; the caller receives it as dynamic.
            if (m_info.m_tokenInfo.type == TokenType.WiFi)
            {
                return Convert.ChangeType(Server, typeof(ComServer.WiFi.CalrebexWiFiComServer));
            }
            else if (m_info.m_tokenInfo.type == TokenType.Bluetooth)
            {
                return Convert.ChangeType(Server, typeof(ComServer.Bluetooth.CalrebexBluetoothComServer));
            }
            else if (m_info.m_tokenInfo.type == TokenType.Zigbee || m_info.m_tokenInfo.type == TokenType.TY_SMESH)
            {
                return Convert.ChangeType(Server, typeof(ComServer.Zigbee.ZigbeeComServer));
            }

            // Token types without a branch give null.
            return null;
        }

        /// <summary>
        /// 设置语言
        /// </summary>
        /// <param name="language"></param>
        /// <returns></returns>
        public bool SetLanguage(LANGUAGE language)
        {
            // Sets both the local language used by GetMsg and Error and the cloud library's
            // language; any value other than CHINESE selects English, and the method always
            // returns true.
            if (language == LANGUAGE.CHINESE)
            {
                m_info.m_lang = "zh";
                CalrebexCloudIf.SetLanguage(CalrebexCloudIf._lang.zhCN);
            }
            else
            {
                m_info.m_lang = "en";
                CalrebexCloudIf.SetLanguage(CalrebexCloudIf._lang.enUS);
            }
            return true;
        }

        /// <summary>
        /// Central failure path. It stores the code, asks the cloud for its description in the
        /// current language, raises a progress event with code 0 and progress 100, and always
        /// returns false so callers can return its result directly.
        /// </summary>
        private bool Error(string errorCode, string exErrorMsg = "")
        {
            m_info.m_errCode = errorCode;
            var res = CalrebexCloudIfLib.CalrebexCloudIf.GetErrorCodeInfo(new CalrebexCloudIfLib.GetErrorCodeInfoReq { code = m_info.m_errCode, lang = m_info.m_lang }, "1.0");
            if (res.success)
            {
                // The extra text follows the description after a space; for example "Timeout" and
                // "COM3" give "Timeout COM3", and a null result leaves just a leading space before
                // the extra text.
                m_info.m_errMsg = res.result?.desc + ' ' + exErrorMsg;
            }
            else
            {
                // When the description lookup itself fails, only the extra text is kept.
                m_info.m_errMsg = exErrorMsg;
            }
            // Raised through the args overload, so the shared messageArgs is left untouched.
            SendProgressMessage(this, new ProgressEventArgs { Code = 0, Progress = 100, Message = m_info.m_errMsg });
            return false;
        }

        /// <summary>
        /// 指定的串口号是否被占用
        /// </summary>
        /// <param name="ComPort"></param>
        /// <returns></returns>
        private bool IsPortOccupied(string ComPort)
        {
            // Starts at true so any failure to open counts as occupied; a successful probe closes
            // the port again at once.
            bool result = true;
            try
            {
                System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort(ComPort);
                port.Open();
                if (port.IsOpen)
                {
                    port.Close();
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // An exception also stores COMMON_EXCEPTION through Error, raising a progress
                // event before the caller reports the port as occupied.
                Error(E_IndependAuth.COMMON_EXCEPTION, ex.Message);
                result = true;
            }
            return result;
        }
    }
}
