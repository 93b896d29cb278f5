/*
 * Pairs a uuid with typed keys; StringEnumConverter serializes each KeyType by its name, not its
 * number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class KeyCheckModel
    {
        public string uuid { get; set; } 
        public List<KeysItem> keys { get; set; } 
    }

    public class KeysItem
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public KeyType type { get; set; } 
        public string val { get; set; }
    }
}
