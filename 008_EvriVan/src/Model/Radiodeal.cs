/*
 * Request naming a radio message and the action taken on it; the response adds nothing to
 * BaseResponse.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvriVan.Model
{
    public class RadiodealReq
    {
        public string radioCode { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public RadioActionType action { get; set; }
    }

    public class RadiodealRsp : BaseResponse
    {
         
    }
}
