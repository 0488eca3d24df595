/*
 * A site tag made of a key plus any extra properties. Because Properties carries
 * JsonExtensionData, every JSON member other than key is collected into it when reading, and
 * written back as top-level members when writing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace DraveDex.Cloud.Core.Models
{
    [Serializable]
    public class SiteTag
    {
        public SiteTag()
        {
            Properties = new Dictionary<string, object>();
        }

        [JsonProperty("key")]
        public string Key { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [JsonExtensionData()]
        public IDictionary<string, object> Properties { get; set; }
    }
}
