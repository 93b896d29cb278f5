/*
 * Mirrors SnDataModel's shape, a name plus a DatasItem list. TestResultDatasItem is a slimmer
 * key-and-result record declared beside it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class TcpTestResultModel
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("datas")]
        public List<DatasItem> Datas { get; set; }
    }

    [JsonObject("DatasItem")]
    public class TestResultDatasItem
    {
        public string KeyName { get; set; }
        public bool Result { get; set; }
    }
}
