namespace Calrebex.Model
{
    /// <summary>
    /// 通信日志的操作类型
    /// </summary>
    public enum OperateType
    {
        SEND,
        RECEIVE,
        Error
    }

    /// <summary>
    /// 通信日志：SEND/RECEIVE 带收发的字节，Error 带异常信息的 UTF-8 字节
    /// </summary>
    public class ComLogInfo
    {
        public OperateType OpType { get; set; }

        public byte[] Data { get; set; }
    }
}
