namespace Calrebex.BurnCollection.Model
{
    /// <summary>
    /// Shared result shape: a numeric code, a message for display and a detail text.
    /// </summary>
    public class BurnResultModel
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 显示的错误信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 错误详情
        /// </summary>
        public string MessageDetail { get; set; }
    }
}
