using Calrebex.IndependentAuthorize.MessageCodes;

namespace Calrebex.IndependentAuthorize.Event
{
    /// <summary>
    /// 进度进度事件处理委托定义
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
