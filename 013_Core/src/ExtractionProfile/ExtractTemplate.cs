/*
 * Typed form of the template JSON built by PalExtractionProfileParser.GetExtractionTemplate. It
 * maps the id, display-name, version and entries keys onto properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;

namespace DraveDex.Cloud.Core.ExtractionProfile
{
    /// <summary>
    /// Represents an extraction template.
    /// </summary>
    public class ExtractTemplate
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("display-name")]
        public string DisplayName { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        /// <summary>
        /// Entries stays raw JSON: each key is a device type and each value an array of quantity
        /// mappings. ExtractTagListBuilder converts it when it builds tags.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [JsonProperty("entries")]
        public JObject Entries { get; set; }

        public ExtractTemplate()
        {
        }
    }
}
