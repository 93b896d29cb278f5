/*
 * Pairs a TcpReceiveDataEnum tag, written by member name through StringEnumConverter, with a
 * DataResult holding a pass flag and an Sn string.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using EvriVan.Model.Enum;

namespace EvriVan.Model
{
    public class SendDataModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public TcpReceiveDataEnum DataType { get; set; }
        public DataResult DataResult { get; set; }
    }

    public class DataResult
    {
        public bool Result { get; set; }
        public string Sn { get; set; }
    }

}
