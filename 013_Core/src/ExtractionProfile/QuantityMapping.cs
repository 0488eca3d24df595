/*
 * One mapping from an origin quantity to a target quantity with a scale factor. The constants hold
 * the same JSON key names that the attributes use.
 */
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.ExtractionProfile
{
    public class QuantityMapping
    {
        public const string OriginIdProperty = "origin-id";
        public const string TargetIdProperty = "target-id";
        public const string ScaleFactorProperty = "scale-factor";

        [JsonProperty("origin-id")]
        public string OriginId { get; set; }

        [JsonProperty("target-id")]
        public string TargetId { get; set; }

        /// <summary>
        /// Serialized as scale-factor, not under the property's own name.
        /// </summary>
        [JsonProperty("scale-factor")]
        public double ScalingFactor { get; set; }
    }
}
