namespace Calrebex.Model
{
    /// <summary>
    /// 串口参数
    /// </summary>
    public class ComPortParas
    {
        public string PortName { get; set; }

        public int BaudRate { get; set; }
    }

    /// <summary>
    /// TCP客户端参数
    /// </summary>
    public class TCPClientParas
    {
        public string HostName { get; set; }

        public int Port { get; set; }
    }

    /// <summary>
    /// TCP服务端参数：在本机所有地址上监听 Port
    /// </summary>
    public class TCPServerParas
    {
        public int Port { get; set; }
    }
}
