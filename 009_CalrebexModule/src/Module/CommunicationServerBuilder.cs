/*
 * Keeps a connection factory from the most recent Use call. Build creates the caller's server type
 * and attaches a new connection made by that factory.
 */
using System;
using Calrebex.Model;

namespace Calrebex.Module
{
    /// <summary>
    /// 通信服务构建器：先选连接方式，再 Build 出调用者的服务类型
    /// </summary>
    public class CommunicationServerBuilder
    {
        /// <summary>
        /// Deferred so that each Build creates its own connection; a later Use call replaces an
        /// earlier one.
        /// </summary>
        private Func<ConnectEntityBase> createEntity;

        public CommunicationServerBuilder UseSerialPort(ComPortParas paras)
        {
            createEntity = () => new ComPort(paras);
            return this;
        }

        public CommunicationServerBuilder UseTCPClient(TCPClientParas paras)
        {
            createEntity = () => new TCPClient(paras);
            return this;
        }

        public CommunicationServerBuilder UseTCPServer(TCPServerParas paras)
        {
            createEntity = () => new TCPServer(paras);
            return this;
        }

        /// <summary>
        /// 建立 T 类型的服务（须继承 CommunicationServer）；未选连接方式或建立失败时返回 null。连接在 Start 时才打开。
        /// </summary>
        public T Build<T>() where T : class, ICommunicationServer, new()
        {
            try
            {
                // T's parameterless constructor runs before the checks, so a type that is not a
                // CommunicationServer is still created and then discarded.
                T server = new T();
                CommunicationServer communicationServer = server as CommunicationServer;
                if (communicationServer == null || createEntity == null)
                {
                    return null;
                }
                communicationServer.Attach(createEntity());
                return server;
            }
            catch (Exception)
            {
                // Exceptions from the server or connection constructors, such as ComPort receiving
                // null parameters, end in null instead of propagating.
                return null;
            }
        }
    }
}
