/*
 * Turns a flat list of DsbTopicInformation records into topic groups for serialization. AddTopics
 * groups the records by GroupKey and builds one DataSeriesControlTopicGroup per key. It adds every
 * record with that key to the group and stores the group in TopicGroups under the key. TopicGroups
 * starts empty from the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using Framework.Interfaces.DataSourceBus;

namespace Framework.Interfaces.CommonDataStructures
{
    [Serializable]
    [DataContract]
    public class DataSeriesControlTopicResponse
    {
        public DataSeriesControlTopicResponse()
        {
            TopicGroups = new Dictionary<string, DataSeriesControlTopicGroup>();
        }

        [DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "For performance, we need to provide direct access to the collection.")]
        public Dictionary<string, DataSeriesControlTopicGroup> TopicGroups { get; set; }

        public void AddTopics(IEnumerable<DsbTopicInformation> dsbTopicInformation)
        {
            // A null argument leaves TopicGroups unchanged.
            if (dsbTopicInformation == null)
            {
                return;
            }

            // The group's display name comes from the first record with that key. For example,
            // records (K1, "A") and (K1, "B") yield one group K1 named "A".
            var distinctGroupsByName = dsbTopicInformation.GroupBy(dsbTopicInfo => dsbTopicInfo.GroupKey).Select(g => new { GroupKey = g.Key, g.First().GroupName });

            foreach (var topicGroup in distinctGroupsByName)
            {
                var tg2 = topicGroup;
                // Filters the whole input again for each distinct key, so the source is enumerated
                // once more per group.
                var topicsInGroup = from x in dsbTopicInformation where x.GroupKey == tg2.GroupKey select x;
                var group = new DataSeriesControlTopicGroup(tg2.GroupKey, tg2.GroupName);
                foreach (var dbsTopicInfo in topicsInGroup)
                {
                    group.AddTopic(dbsTopicInfo.TopicId, dbsTopicInfo.Name, dbsTopicInfo.SystemName, dbsTopicInfo.UnitId, dbsTopicInfo.UnitName, dbsTopicInfo.UnitSymbol, dbsTopicInfo.TopicMetadata);
                }
                // GroupKey must be non-null and not already present in TopicGroups, or
                // Dictionary.Add throws. This also applies to a key left over from an earlier
                // AddTopics call.
                TopicGroups.Add(tg2.GroupKey, group);
            }
        }
    }
}
