/*
 * Holds one topic's identity, unit description and a name-keyed map of metadata entries, in a form
 * that both binary serialization and data contracts can carry. The constructor takes the metadata
 * dictionary as given, and both AddMetadata overloads write into that same dictionary, so any
 * caller holding a reference to it sees the additions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures {
    /// <summary>
    /// Represents a single topic for the data series control.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DataSeriesControlTopic {
        public DataSeriesControlTopic(long topicId, 
                                      string topicName, 
                                      string systemName, 
                                      long unitId, 
                                      string unitName, 
                                      string unitSymbol, 
                                      Dictionary<string, DataSeriesControlTopicMetadata> topicMetadata) {
            TopicId = topicId;
            TopicName = topicName;            
            SystemName = systemName;
            UnitId = unitId;
            UnitName = unitName;
            UnitSymbol = unitSymbol;
            // The dictionary reference is stored, not copied, and no dictionary is created here,
            // so AddMetadata only works once TopicMetadata refers to one.
            TopicMetadata = topicMetadata;
        }

        [DataMember]
        public long TopicId { get; set; }

        [DataMember]
        public string TopicName { get; set; }

        [DataMember]
        public string SystemName { get; set; }

        [DataMember]
        public long UnitId { get; set; }

        [DataMember]
        public string UnitName { get; set; }

        [DataMember]
        public string UnitSymbol { get; set; }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "For performance, we need to provide direct access to the collection.")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "We need an ordered list here.")]
        [DataMember]
        public Dictionary<string, DataSeriesControlTopicMetadata> TopicMetadata { get; set; }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when metadataName is already a key, so each name
        /// can be added once; assigning through the TopicMetadata indexer is the way to replace an
        /// entry.
        /// </summary>
        public void AddMetadata(string metadataName, DataSeriesControlTopicMetadata value) {
            TopicMetadata.Add(metadataName, value);
        }

        /// <summary>
        /// metadataName is used both as the dictionary key and as the entry's MetadataName, so the
        /// two always match for entries added through this overload.
        /// </summary>
        public void AddMetadata(string metadataName, string metadataTranslatedName, string metadataValue, string metadataTranslatedValue) {
            AddMetadata(metadataName, new DataSeriesControlTopicMetadata(metadataName, metadataTranslatedName, metadataValue, metadataTranslatedValue));
        }
    }
}
