/*
 * Describes one site: identity, platform and agent details, free-form properties, tags and nested
 * tag metadata. The name "SiteInformation" is passed to the base message. The constructor creates
 * empty collections so callers can add to them right away. Tag metadata can be replaced as a whole
 * from JSON or set one top-level entry at a time. ExtractTagListBuilder reads its "source" entry
 * to build extract tags.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraveDex.Cloud.Core.Models
{
    [Serializable]
    public class SiteInformation : CloudAgentMessage
    {
        public SiteInformation()
            : base("SiteInformation")
        {
            Properties = new PropertyDictionary();
            Tags = new Collection<SiteTag>();
            TagMetadata = new TagPropertyMetadataDictionary();
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings")]
        [JsonProperty("urn")]//we cannot use an URI type due to the recent change which permit every ID to exist
        public string SiteUrn { get; set; }

        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("platform-version")]
        public string PlatformVersion { get; set; }

        [JsonProperty("agent")]
        public string Agent { get; set; }

        [JsonProperty("agent-version")]
        public string AgentVersion { get; set; }

        [JsonProperty("agent-host")]
        public string AgentHost { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [JsonProperty("properties")]
        public PropertyDictionary Properties { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [JsonProperty("tags")]
        public Collection<SiteTag> Tags { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [JsonProperty("tag-metadata")]
        public TagPropertyMetadataDictionary TagMetadata { get; set; }

        /// <summary>
        /// Replaces the whole metadata dictionary with one converted from the JSON; earlier
        /// contents are discarded, not merged. The JSON must nest three levels of objects, as in {
        /// "source": { "M1": { "device-type": "Meter" } } }.
        /// </summary>
        public void SetTagMetadata(JObject metadata)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }
            TagMetadata = metadata.ToObject<TagPropertyMetadataDictionary>();
        }

        /// <summary>
        /// Adds or overwrites one top-level entry such as "source" and leaves the other entries
        /// untouched. Unlike TagPropertyMetadataDictionary.Set, it replaces that entry's entire
        /// contents rather than a single value.
        /// </summary>
        public void AddTagPropertyMetadata(string propertyName, JObject propertyMetadata)
        {
            if (String.IsNullOrWhiteSpace(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }
            if (propertyMetadata == null)
            {
                throw new ArgumentNullException("propertyMetadata");
            }

            TagMetadata[propertyName] = propertyMetadata.ToObject<System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>>();
        }

        /// <summary>
        /// Reports the number of tags rather than the tags themselves. TriggerAction is inherited
        /// from the base message.
        /// </summary>
        public override string ToString()
        {
            return String.Format("SITE: {0} Platform[{1}+{2}] Agent[{3}+{4}] Tags[{5}] TriggerAction[{6}]", Id, Platform, PlatformVersion, Agent, AgentVersion, Tags.Count, TriggerAction);
        }
    }
}
