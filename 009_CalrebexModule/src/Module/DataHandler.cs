/*
 * Passes raw received byte blocks to registered handlers and sends raw bytes through the server's
 * connection entity. Each block given to OnReceived goes to every handler registered so far, with
 * the server as sender. Handlers stay registered until Reset removes all of them together.
 */
using System.Collections.Generic;

namespace Calrebex.Module
{
    /// <summary>
    /// 原始字节的收发
    /// </summary>
    public class DataHandler
    {
        private readonly CommunicationServer server;

        /// <summary>
        /// Locked on itself because registration, Reset and delivery may run on different threads.
        /// </summary>
        private readonly List<TyEventHandler<byte[]>> handlers = new List<TyEventHandler<byte[]>>();

        internal DataHandler(CommunicationServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// 注册接收处理：每收到一段数据调用一次
        /// </summary>
        public void RegisterDataReceivedHandler(TyEventHandler<byte[]> handler)
        {
            lock (handlers)
            {
                handlers.Add(handler);
            }
        }

        /// <summary>
        /// 发送不等回复，写失败时重发，最多 sendRetryTimes 次（至少一次）
        /// </summary>
        public bool SendNoWait(byte[] data, int sendRetryTimes)
        {
            // Example: sendRetryTimes 3 tries Write at i = 0, 1, 2. A value of 0 or less still
            // tries once because of the i == 0 test. It stops at the first success and does not
            // wait between tries.
            for (int i = 0; i == 0 || i < sendRetryTimes; i++)
            {
                if (server.ConnectEntity.Write(data, 0, -1))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 取消所有接收处理
        /// </summary>
        public void Reset()
        {
            lock (handlers)
            {
                handlers.Clear();
            }
        }

        internal void OnReceived(byte[] data)
        {
            List<TyEventHandler<byte[]>> current;
            lock (handlers)
            {
                // Calls use a snapshot, so a handler may register another handler or call Reset
                // during delivery without changing the list being enumerated. New handlers first
                // get the next block.
                current = new List<TyEventHandler<byte[]>>(handlers);
            }
            foreach (TyEventHandler<byte[]> handler in current)
            {
                // Handlers run one after another on the thread that delivered the data, and an
                // exception in one stops the rest for this block.
                handler(server, data);
            }
        }
    }
}
