using Calrebex.Model;

namespace Calrebex.Module
{
    /// <summary>
    /// 通信服务接口
    /// </summary>
    public interface ICommunicationServer
    {
        /// <summary>
        /// 连接实体：串口(ComPort)、TCP客户端(TCPClient)或TCP服务端(TCPServer)
        /// </summary>
        ConnectEntityBase ConnectEntity { get; }

        /// <summary>
        /// 通信日志
        /// </summary>
        event TyEventHandler<ComLogInfo> ServerLogEvent;

        bool Start();

        bool Stop();

        /// <summary>
        /// 取连接实体的扩展功能，如 IComPortSignal、ISessionManager；不支持时为 null
        /// </summary>
        T GetConnectExtensions<T>() where T : class;
    }
}
