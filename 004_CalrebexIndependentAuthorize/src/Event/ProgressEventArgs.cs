using System;

namespace Calrebex.IndependentAuthorize.Event
{
    /// <summary>
    /// 进度事件参数：消息码（错误时为0）、进度（0-100）、消息
    /// </summary>
    public class ProgressEventArgs : EventArgs
    {
        public int Code { get; set; }
        public int Progress { get; set; }
        public string Message { get; set; }
    }
}
