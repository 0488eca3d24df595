/*
 * JSON model of a measurement's cumulative flag, unit prefix and unit base, under explicit JSON
 * key names.
 */
using Newtonsoft.Json;

namespace DraveDex.Cloud.Agent.Pme
{
    public class MeasureInfo
    {
        [JsonProperty("is-cumulative")]
        public bool IsCumulative { get; set; }

        [JsonProperty("unit-prefix")]
        public string UnitPrefix { get; set; }

        [JsonProperty("unitBase")]
        public string UnitBase { get; set; }
    }
}
