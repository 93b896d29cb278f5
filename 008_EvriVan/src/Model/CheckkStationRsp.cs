/*
 * Response shape with a boolean result plus a success flag, error message and error code.
 */
namespace EvriVan.Model
{
    public class CheckkStationRsp
    {
        public bool result { get; set; }
        public int t { get; set; }
        public bool success { get; set; }
        public string errorMsg { get; set; }
        public string errorCode { get; set; }
    }
}
