/*
 * Pairs one connection with two receivers. Each received chunk goes first to FrameHandler and then
 * to DataHandler, and the connection's log entries are raised again as ServerLogEvent. Attach must
 * run before Start or Stop do anything.
 */
using Calrebex.Model;

namespace Calrebex.Module
{
    /// <summary>
    /// 通信服务：由 CommunicationServerBuilder 建立在一个连接上，
    /// DataHandler 收发原始字节，FrameHandler 收发帧
    /// </summary>
    public class CommunicationServer : ICommunicationServer
    {
        public CommunicationServer()
        {
            FrameHandler = new FrameHandler(this);
            DataHandler = new DataHandler(this);
        }

        public ConnectEntityBase ConnectEntity { get; private set; }

        public FrameHandler FrameHandler { get; }

        public DataHandler DataHandler { get; }

        public event TyEventHandler<ComLogInfo> ServerLogEvent;

        /// <summary>
        /// Called by the builder after construction. Cleared is wired to FrameHandler.Clear, so a
        /// ClearBuffer on the connection also resets the frame handler.
        /// </summary>
        internal void Attach(ConnectEntityBase entity)
        {
            ConnectEntity = entity;
            entity.DataReceived += data =>
            {
                FrameHandler.OnReceived(data);
                DataHandler.OnReceived(data);
            };
            entity.Cleared += FrameHandler.Clear;
            entity.Log += (type, data) => ServerLogEvent?.Invoke(this, new ComLogInfo { OpType = type, Data = data });
        }

        /// <summary>
        /// 打开连接，已打开时直接返回 true
        /// </summary>
        public bool Start()
        {
            // Returns false when no connection was attached.
            return ConnectEntity != null && ConnectEntity.Open();
        }

        public bool Stop()
        {
            if (ConnectEntity == null)
            {
                return false;
            }
            ConnectEntity.Close();
            return true;
        }

        /// <summary>
        /// Exposes the connection through an optional interface such as IComPortSignal; returns
        /// null when the connection type does not implement it.
        /// </summary>
        public T GetConnectExtensions<T>() where T : class
        {
            return ConnectEntity as T;
        }
    }
}
