/*
 * Plain data record for burn authorization results, which Log.SetInfo<T> can write as one JSON
 * line.
 */
namespace EvriVan.Log
{
    /// <summary>
    /// 烧录授权日志记录
    /// </summary>
    public class LogBurnAuthorizeInfo
    {
        public string Type { get; set; }
        public string Token { get; set; }
        public string PortName { get; set; }
        public string Sn { get; set; }
        public string Message { get; set; }
        public bool Result { get; set; }
    }
}
