/*
 * Base for all connections. Derived classes supply open, close, settings and the raw write. This
 * class wraps writes with logging and error capture, and it raises the internal events that
 * CommunicationServer subscribes to in Attach.
 */
using System;
using System.Text;
using Calrebex.Model;

namespace Calrebex.Module
{
    /// <summary>
    /// 连接实体：打开、关闭、写数据；收到的数据和收发日志交给所属的通信服务
    /// </summary>
    public abstract class ConnectEntityBase
    {
        internal event Action<byte[]> DataReceived;

        internal event Action Cleared;

        internal event Action<OperateType, byte[]> Log;

        public abstract bool IsOpen { get; }

        /// <summary>
        /// 打开连接并开始接收，已打开时返回 true
        /// </summary>
        public abstract bool Open();

        public abstract void Close();

        public abstract object GetParas();

        public abstract void SetParas(object paras);

        /// <summary>
        /// 写数据，count 为 -1 时写到数组末尾；出错时返回 false
        /// </summary>
        public bool Write(byte[] data, int offset, int count)
        {
            try
            {
                // Any negative count means "to the end of the array": a 10-byte array with offset
                // 2 writes 8 bytes.
                if (count < 0)
                {
                    count = data.Length - offset;
                }
                WriteData(data, offset, count);
                // The log receives a copy of just the written range, and only after WriteData did
                // not throw.
                byte[] sent = new byte[count];
                Array.Copy(data, offset, sent, 0, count);
                Log?.Invoke(OperateType.SEND, sent);
                return true;
            }
            catch (Exception ex)
            {
                // Failures, including a null array or an out-of-range offset, are logged as Error
                // entries and reported through the return value.
                OnError(ex);
                return false;
            }
        }

        /// <summary>
        /// 清除尚未处理的接收数据
        /// </summary>
        public virtual void ClearBuffer()
        {
            Cleared?.Invoke();
        }

        protected abstract void WriteData(byte[] data, int offset, int count);

        protected void OnReceived(byte[] data)
        {
            // Received data is logged before the server gets it.
            Log?.Invoke(OperateType.RECEIVE, data);
            DataReceived?.Invoke(data);
        }

        protected void OnError(Exception ex)
        {
            Log?.Invoke(OperateType.Error, Encoding.UTF8.GetBytes(ex.Message));
        }
    }
}
