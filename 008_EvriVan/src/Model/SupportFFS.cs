/*
 * Carries the reply saying whether an order needs FFS; needFFS is a string, not a bool.
 */
namespace EvriVan.Model
{
    public class SupportFFSRsp : BaseResponse
    {
        public SupportFFSResult result { get; set; }
    }

    public class SupportFFSResult
    {
        public string orderCode { get; set; }
        public string needFFS { get; set; }
        public string ffsPID { get; set; }
    }
}
