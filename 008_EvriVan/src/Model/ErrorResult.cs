using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace EvriVan.Model
{
    /// <summary>
    /// Lowercase property names map straight onto the JSON keys of an error lookup result.
    /// </summary>
    [JsonObject("Result")]
    public class ErrorResult
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 语言
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public Language lang { get; set; }
        /// <summary>
        /// 错误描述
        /// </summary>
        public string desc { get; set; }
        /// <summary>
        /// 解决方案
        /// </summary>
        public string solution { get; set; }
    }
}
