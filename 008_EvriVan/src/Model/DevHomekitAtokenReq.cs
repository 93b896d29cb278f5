/*
 * Request that pairs a device sn with an auuid value.
 */
namespace EvriVan.Model
{
    public class DevHomekitAtokenReq
    {
        public string sn { get; set; }
        public string auuid { get; set; }
    }
}
