/*
 * Collects topics under a key and a display name, keeping them in insertion order in a list that
 * starts empty. AddTopic builds each DataSeriesControlTopic from its parts and skips any topic
 * whose TopicId is already in the list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures {
    /// <summary>
    /// Represents a group of topics for the data series control.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DataSeriesControlTopicGroup {
        public DataSeriesControlTopicGroup(string topicGroupKey, string topicGroupName) {
            TopicGroupKey = topicGroupKey;
            TopicGroupName = topicGroupName;
            // Starting with an empty list lets AddTopic be called straight after construction.
            Topics = new List<DataSeriesControlTopic>();
        }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "For performance, we need to provide direct access to the collection.")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "We need an ordered list here.")]
        [DataMember]
        public List<DataSeriesControlTopic> Topics { get; set; }

        [DataMember]
        public string TopicGroupKey { get; set; }

        [DataMember]
        public string TopicGroupName { get; set; }

        public void AddTopic(long topicId, 
                             string topicName, 
                             string systemName, 
                             long unitId, 
                             string unitName, 
                             string unitSymbol, 
                             Dictionary<string, DataSeriesControlTopicMetadata> topicMetadata) {
            // A linear scan by TopicId; when a match exists the call does nothing, so the first
            // topic wins: adding id 5 as "A" and then as "B" leaves one entry named "A", and the
            // second metadata dictionary is not merged into it.
            if (Topics.Where(x => x.TopicId == topicId).FirstOrDefault() == null) {
                var topic = new DataSeriesControlTopic(topicId, topicName, systemName, unitId, unitName, unitSymbol, topicMetadata);                
                Topics.Add(topic);
            }
        }
    }
}
