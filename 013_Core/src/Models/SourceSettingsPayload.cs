/*
 * Carries the settings of one source together with a changed flag, serialized as source, changed
 * and settings. The constructor starts Settings as an empty list so settings can be added
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Models
{
    [Serializable]
    public class SourceSettingsPayload
    {
        public SourceSettingsPayload()
        {
            Settings = new List<SourceSetting>();
        }

        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("changed")]
        public bool Changed { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [JsonProperty("settings")]
        public IList<SourceSetting> Settings { get; set; }
    }
}
