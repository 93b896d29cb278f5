using Calrebex.BurnCollection.Event;

namespace Calrebex.BurnCollection.Upgrade
{
    /// <summary>
    /// 升级接口，提供事件回调
    /// </summary>
    public interface IUpgrade
    {
        /// <summary>
        /// 升级进度回调事件
        /// </summary>
        event ProgressEventHandler UpgradeProgressEvent;

        /// <summary>
        /// 升级消息回调事件
        /// </summary>
        event MessageEventHandler UpgradeMessageEvent;

        /// <summary>
        /// 升级日志回调事件
        /// </summary>
        event LogEventHandler UpgradeLogEvent;
    }
}
