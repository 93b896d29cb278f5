/*
 * Request body with just an sn, used to ask for HomeKit info.
 */
namespace EvriVan.Model
{
    public class GetHomeKitInfoReq
    {
        public string sn
        {
            get;set;
        }

    }
}
