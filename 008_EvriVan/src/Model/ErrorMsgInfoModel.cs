/*
 * Error message record for JSON. ErrorCode is written as "code", and Language is written as "lang"
 * in the enum member's name text through StringEnumConverter. Msg is left out of serialization
 * entirely.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvriVan.Model
{
    public class ErrorMsgInfoModel
    {
        /// <summary>
        /// 错误消息
        /// </summary>
        [JsonIgnore]
        public string Msg
        {
            get;set;
        }

        /// <summary>
        /// 错误码
        /// </summary>
        [JsonProperty(PropertyName ="code")]
        public string ErrorCode
        {
            get;set;
        }

        /// <summary>
        /// 语言
        /// </summary>
        [JsonProperty(PropertyName ="lang")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Language Language
        {
            get;set;
        }
    }
}
