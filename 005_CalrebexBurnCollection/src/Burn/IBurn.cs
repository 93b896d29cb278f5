using Calrebex.BurnCollection.Event;

namespace Calrebex.BurnCollection.Burn
{
    /// <summary>
    /// 烧录接口，提供事件回调
    /// </summary>
    public interface IBurn
    {
        /// <summary>
        /// 烧录进度回调事件
        /// </summary>
        event ProgressEventHandler BurnProgressEvent;

        /// <summary>
        /// 烧录消息回调事件
        /// </summary>
        event MessageEventHandler BurnMessageEvent;

        /// <summary>
        /// 烧录日志回调事件
        /// </summary>
        event LogEventHandler BurnLogEvent;
    }
}
