using System;

namespace Calrebex.BurnCollection.Event
{
    /// <summary>
    /// 日志
    /// </summary>
    public class LogEventArgs
    {
        /// <summary>
        /// 日志数据
        /// </summary>
        public string LogData { get; set; }
    }
    /// <summary>
    /// 消息
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// 状态代码
        /// </summary>
        public int Code { get; set; }
        /// <summary>
        /// 消息
        /// </summary>
        public string Message { get; set; }
    }
    /// <summary>
    /// 串口事件
    /// </summary>
    public class PortEventArgs : EventArgs
    {
        /// <summary>
        /// 端口是否挂载
        /// </summary>
        public bool IsExist { get; set; }

        /// <summary>
        /// 端口名
        /// </summary>
        public String PortName { get; set; }
    }
    /// <summary>
    /// 进度事件
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// 进度
        /// </summary>
        public int Progress { get; set; }
    }
}
