/*
 * Carries one metadata entry as four strings, a name and a value plus a translated form of each,
 * so the raw pair is kept beside the text meant for display. It has no behaviour beyond holding
 * these values for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures {
    /// <summary>
    /// Represents metadata.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DataSeriesControlTopicMetadata {
        public DataSeriesControlTopicMetadata(string metadataName, string metadataTranslatedName, string metadataValue, string metadataTranslatedValue) {
            MetadataName = metadataName;
            MetadataTranslatedName = metadataTranslatedName;
            MetadataValue = metadataValue;
            MetadataTranslatedValue = metadataTranslatedValue;

        }

        [DataMember]
        public string MetadataName { get; set; }

        [DataMember]
        public string MetadataTranslatedName { get; set; }

        [DataMember]
        public string MetadataValue { get; set; }

        [DataMember]
        public string MetadataTranslatedValue { get; set; }        
    }
}
