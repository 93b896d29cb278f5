/*
 * Requests sequence config by module type; the response returns a bootloader value inside chip
 * properties plus a list of sequence strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace EvriVan.Model
{
    public class SequenceConfigModelreq
    {
        public string moduleType { get; set; }
    }
    public class SequenceConfigModel
    {
        public SequenceConfigResult result { get; set; }
        public int t { get; set; }
        public bool success { get; set; }
        public string errorMsg { get; set; }
    }
    public class ChipPropertiesJson
    {
        public string bootloader { get; set; }
    }
    /// <summary>
    /// The JsonObject attribute sets the type's id to Result; property names still come from the
    /// code.
    /// </summary>
    [JsonObject("Result")]
    public class SequenceConfigResult
    {
        public ChipPropertiesJson chipPropertiesJson { get; set; }
        public List<string> sequenceInfos { get; set; }
    }

}
