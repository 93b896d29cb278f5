/*
 * Describes a craft-line query response and the station entries it carries, shaped for
 * Newtonsoft.Json deserialization. StationInfo maps lowercase JSON names onto its properties. Two
 * of its setters derive extra state as they are assigned: containsSampling sets
 * IsShowSamplingProgress, and the sampling string is itself parsed as JSON into SamplingInfo.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvriVan.Model
{
    public class CraftLineModel
    {
        public Result result { get; set; }
        public bool success { get; set; }
        public string errorCode { get; set; }
        public string errorMsg { get; set; }
    }

    [JsonObject("NodeListItem")]
    public class StationInfo
    {
        [JsonProperty("code")]
        public string Code { get; set; }
        [JsonProperty("desc")]
        public string Desc { get; set; }
        [JsonProperty("programs")]
        public string Programs { get; set; }
        [JsonProperty("containsSampling")]
        public int ContainsSampling
        {
            get { return containsSampling; }
            set
            {
                containsSampling = value;
                // Only the value 1 turns the sampling progress display on; 0 and every other
                // number turn it off.
                if (value==1)
                {
                    IsShowSamplingProgress = true;
                }
                else
                {
                    IsShowSamplingProgress = false;
                }
            }
        }

        public bool IsShowSamplingProgress
        {
            get { return isShowSamplingProgress; }
            set { isShowSamplingProgress = value; }
        }

        [JsonProperty("sampling")]
        public string Sampling
        {
            get { return _sampling; }
            set
            {
                _sampling = value;
                // A null sampling string leaves SamplingInfo as it was. Text that is not valid
                // JSON for SamplingInfo throws from this setter.
                if (value != null)
                {
                    SamplingInfo = JsonConvert.DeserializeObject<SamplingInfo>(value);
                }
            }
        }

        public SamplingInfo SamplingInfo { get; set; }

        private int containsSampling;
        private bool isShowSamplingProgress;
        private string _sampling;
    }

    public class SamplingInfo
    {
        [JsonProperty("t")]
        public string Type { get; set; } 
        [JsonProperty("o")]
        public List<OptionalInfo> Optional { get; set; }
    }
}
