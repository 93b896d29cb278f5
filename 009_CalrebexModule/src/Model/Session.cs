using System;
using System.Net.Sockets;

namespace Calrebex.Model
{
    /// <summary>
    /// TCP服务端上的一个客户端连接
    /// </summary>
    public class Session
    {
        public Socket TcpSocket { get; set; }
    }

    /// <summary>
    /// 串口输入信号变化的类型。DSR 与 SerialSignal_DSR 是同一信号的两个名字。
    /// </summary>
    public enum SerialSignalChange
    {
        DSR,
        SerialSignal_DSR = DSR,
        CTS
    }

    /// <summary>
    /// 串口信号变化事件参数
    /// </summary>
    public class SerialSignalChangedEventArgs : EventArgs
    {
        public SerialSignalChange EventType { get; set; }
    }
}
