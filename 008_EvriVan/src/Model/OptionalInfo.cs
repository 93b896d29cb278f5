/*
 * Holds a test value and a standard value under the JSON keys "v" and "b". The value is a double,
 * while the standard is an int.
 */
using Newtonsoft.Json;

namespace EvriVan.Model
{
    public class OptionalInfo
    {
        /// <summary>
        /// 测试值
        /// </summary>
        [JsonProperty("v")]
        public double Value { get; set; }
        /// <summary>
        /// 标准值
        /// </summary>
        [JsonProperty("b")]
        public int BiggerThan { get; set; }
    }
}
