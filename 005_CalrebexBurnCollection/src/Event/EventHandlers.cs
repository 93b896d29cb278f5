namespace Calrebex.BurnCollection.Event
{
    /// <summary>
    /// 日志回调委托
    /// </summary>
    public delegate void LogEventHandler(object sender, LogEventArgs e);

    /// <summary>
    /// 消息回调委托
    /// </summary>
    public delegate void MessageEventHandler(object sender, MessageEventArgs e);

    /// <summary>
    /// 端口信息回调委托
    /// </summary>
    public delegate void PortEventHandler(object sender, PortEventArgs e);

    /// <summary>
    /// 进度回调委托
    /// </summary>
    public delegate void ProgressEventHandler(object sender, ProgressEventArgs e);
}
