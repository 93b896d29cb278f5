using System.Collections.Generic;

namespace Calrebex.IndependentAuthorize.MessageCodes
{
    /// <summary>
    /// 通用消息码
    /// </summary>
    public static class CommonMsgCode
    {
        public const int SerialPortInitOK = 1001;
        public const int TCPInitOK = 1002;
        public const int ADBInitOK = 1003;
        public const int AuthStart = 1004;
        public const int AuthCheckStart = 1005;
        public const int CommitStationStatusOK = 1006;
    }

    /// <summary>
    /// 授权流程消息码
    /// </summary>
    public static class AuthMsgCode
    {
        public const int EnterTestModeOK = 2001;
        public const int ReadMacOK = 2002;
        public const int RegisterOK = 2003;
        public const int WriteMacOK = 2004;
        public const int WriteSNOK = 2005;
        public const int WriteAuzKeyOK = 2006;
        public const int ReadAuzKeyOK = 2007;
        public const int AuthValidatenOK = 2008;
        public const int WriteCertFileOK = 2009;
        public const int SoftResetOK = 2010;
        public const int ReEnterTestModeOK = 2011;
        public const int VerigyPskKeyOK = 2012;
        public const int WritePIDOK = 2013;
        public const int WriteFirmSignOK = 2014;
        public const int ReadPidOK = 2015;
    }

    /// <summary>
    /// 授权检测流程消息码
    /// </summary>
    public static class AuthCheckMsgCode
    {
        public const int EnterTestModeOK = 3001;
        public const int ReadMACOK = 3002;
        public const int ReadSNOK = 3003;
        public const int ReadAuzKeyOK = 3004;
        public const int ReadPIDOK = 3005;
        public const int AuthCheckOK = 3006;
    }

    /// <summary>
    /// 消息码对应的中英文消息
    /// </summary>
    public static class MessageCode
    {
        private static readonly Dictionary<int, string[]> m_msgs = new Dictionary<int, string[]>
        {
            { CommonMsgCode.SerialPortInitOK, new[] { "串口初始化成功", "Serial port initialized" } },
            { CommonMsgCode.TCPInitOK, new[] { "网口初始化成功", "TCP initialized" } },
            { CommonMsgCode.ADBInitOK, new[] { "ADB初始化成功", "ADB initialized" } },
            { CommonMsgCode.AuthStart, new[] { "开始授权", "Authorization started" } },
            { CommonMsgCode.AuthCheckStart, new[] { "开始授权检测", "Authorization check started" } },
            { CommonMsgCode.CommitStationStatusOK, new[] { "工站结果提交成功", "Station result committed" } },
            { AuthMsgCode.EnterTestModeOK, new[] { "进入测试模式成功", "Entered test mode" } },
            { AuthMsgCode.ReadMacOK, new[] { "读取MAC成功", "MAC read" } },
            { AuthMsgCode.RegisterOK, new[] { "获取授权数据成功", "Authorization data received" } },
            { AuthMsgCode.WriteMacOK, new[] { "写MAC成功", "MAC written" } },
            { AuthMsgCode.WriteSNOK, new[] { "写SN成功", "SN written" } },
            { AuthMsgCode.WriteAuzKeyOK, new[] { "写授权码成功", "Authorization key written" } },
            { AuthMsgCode.ReadAuzKeyOK, new[] { "读取授权码成功", "Authorization key read" } },
            { AuthMsgCode.AuthValidatenOK, new[] { "授权验证成功", "Authorization validated" } },
            { AuthMsgCode.WriteCertFileOK, new[] { "写证书文件成功", "Certificate files written" } },
            { AuthMsgCode.SoftResetOK, new[] { "软件复位成功", "Soft reset done" } },
            { AuthMsgCode.ReEnterTestModeOK, new[] { "重新进入测试模式成功", "Re-entered test mode" } },
            { AuthMsgCode.VerigyPskKeyOK, new[] { "通信密码校验成功", "PSK key verified" } },
            { AuthMsgCode.WritePIDOK, new[] { "写PID成功", "PID written" } },
            { AuthMsgCode.WriteFirmSignOK, new[] { "写固件签名成功", "Firmware signature written" } },
            { AuthMsgCode.ReadPidOK, new[] { "读取PID成功", "PID read" } },
            { AuthCheckMsgCode.EnterTestModeOK, new[] { "进入测试模式成功", "Entered test mode" } },
            { AuthCheckMsgCode.ReadMACOK, new[] { "读取MAC成功", "MAC read" } },
            { AuthCheckMsgCode.ReadSNOK, new[] { "读取SN成功", "SN read" } },
            { AuthCheckMsgCode.ReadAuzKeyOK, new[] { "读取授权码成功", "Authorization key read" } },
            { AuthCheckMsgCode.ReadPIDOK, new[] { "读取PID成功", "PID read" } },
            { AuthCheckMsgCode.AuthCheckOK, new[] { "授权检测成功", "Authorization check passed" } },
        };

        /// <summary>
        /// 获取消息码对应的消息，未定义的消息码返回空字符串
        /// </summary>
        public static string GetMsg(int code, LANGUAGE language)
        {
            string[] msg;
            if (!m_msgs.TryGetValue(code, out msg))
            {
                return "";
            }
            return msg[language == LANGUAGE.ENGLISH ? 1 : 0];
        }
    }
}
