/*
 * Holds a named list of DatasItem key, value and result entries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace EvriVan.Model
{
    [Serializable]
    public class SnDataModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("datas")]
        public List<DatasItem> Datas { get; set; }
    }
    [Serializable]
    public class DatasItem
    {
        public string KeyName { get; set; }
        public string KeyValue { get; set; }
        public bool Result { get; set; }
        /// <summary>
        /// Angle, QRPos and ImageWith have internal getters: Json.NET can set them when reading but
        /// leaves them out when writing, while code in this assembly can still read them.
        /// </summary>
        public int Angle { internal get; set; }
        public float QRPos { internal get; set; }
        public int ImageWith { internal get; set; }
    }
}
