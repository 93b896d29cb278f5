/*
 * Response for HomeKit info: BaseResponse plus a result object. The result's string fields carry
 * the accessory identity, token and setup data, and are filled by matching their JSON names.
 */
namespace EvriVan.Model
{
    public class GetHomeKitInfoRsp:BaseResponse
    {
        public HomeKitInforesult result { get; set; }
    }

    public class HomeKitInforesult
    {
        public string accessoryName { get; set; }
        public string manufacture { get; set; }
        public string model { get; set; }
        public string auuid { get; set; }
        public string atoken { get; set; }
        public string setupSalt { get; set; }
        public string setupVerify { get; set; }
        public string setupId { get; set; }
        public string setupCode { get; set; }
        public string setupPayload { get; set; }
        public string productData { get; set; }
    }
}
