/*
 * Holds the progress, message and log events that callers subscribe to, and forwards them to a
 * burn tool by copying the current subscribers onto the tool's matching events.
 */
using Calrebex.BurnCollection.Burn;
using Calrebex.BurnCollection.Event;

namespace Calrebex.BurnCollection.Collection
{
    /// <summary>
    /// 烧录类集合基类
    /// </summary>
    public class CollectionBase
    {
        #region =============类事件============

        /// <summary>
        /// 烧录进度事件
        /// </summary>
        public event ProgressEventHandler BurnProgressEvent;

        /// <summary>
        /// 烧录信息事件
        /// </summary>
        public event MessageEventHandler BurnMessageEvent;

        /// <summary>
        /// 烧录日志事件
        /// </summary>
        public event LogEventHandler BurnLogEvent;
        
        #endregion

        #region =============类方法============

        /// <summary>
        /// 统一绑定事件
        /// </summary>
        /// <param name="burn"></param>
        protected void BindingEvents(IBurn burn)
        {
            if (BurnProgressEvent != null)
            {
                // Removing before adding keeps repeated binding of the same tool from registering
                // the handlers twice; handlers added to this class after binding are not
                // forwarded, because the tool holds the delegate as it was at that moment.
                burn.BurnProgressEvent -= BurnProgressEvent; 
                burn.BurnProgressEvent += BurnProgressEvent;
            }

            if (BurnMessageEvent != null)
            {
                burn.BurnMessageEvent -= BurnMessageEvent;
                burn.BurnMessageEvent += BurnMessageEvent;
            }

            if (BurnLogEvent != null)
            {
                burn.BurnLogEvent -= BurnLogEvent;
                burn.BurnLogEvent += BurnLogEvent;
            }
        }
        #endregion
    }
}
