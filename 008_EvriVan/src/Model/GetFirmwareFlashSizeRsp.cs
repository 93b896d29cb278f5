/*
 * Response shape whose result arrives as a string, with a success flag, error message and error
 * code.
 */
namespace EvriVan.Model
{
    public class GetFirmwareFlashSizeRsp
    {
        public string result { get; set; }
        public int t { get; set; }
        public bool success { get; set; }
        public string errorMsg { get; set; }
        public string errorCode { get; set; }
    }
}
