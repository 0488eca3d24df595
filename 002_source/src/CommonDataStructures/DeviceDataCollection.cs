/*
 * Holds the time-value pairs of one device, grouped into one TopicDataCollection per topic id in
 * TopicDataDictionary. Add looks up or creates the topic entry under a private lock and then
 * appends the value to it, while the internal Add only ensures that an empty entry exists.
 * Enumeration yields the topic collections, and Count sums their sizes. The time zone id is
 * checked against the system time zones when it is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures {
    /// <summary>
    /// The values for a given device.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://contracts.example/power/services/2012/01/CommonDataStructures", Name = "DeviceDataCollection")]
    public class DeviceDataCollection : IEnumerable<TopicDataCollection> {
        /// <summary>
        /// Guards the look-up-or-create step in both Add methods. It is rebuilt after
        /// deserialization, because data contract deserialization does not run constructors.
        /// </summary>
        private object _addSyncLock;
        private string _timeZoneId;

        /// <summary>
        /// Gets or sets the topic data dictionary.
        /// </summary>
        /// <remarks>For performance reasons, we allow direct access to the collection.</remarks>
        /// <value>The topic data dictionary.</value>
        [DataMember(Name = "TopicDataDictionary", Order = 0)]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Dictionary<long, TopicDataCollection> TopicDataDictionary { get; set; }

        /// <summary>
        /// Gets the logical device id.
        /// </summary>
        [DataMember(Name = "LogicalDeviceId", Order = 0)]
        public long LogicalDeviceId { get; set; }

        /// <summary>
        /// Gets the device's time zone id.
        /// </summary>
        [DataMember(Name = "TimeZoneId", Order = 0)]
        public string TimeZoneId {
            get { return _timeZoneId; }
            // Blank or whitespace ids become null. Any other id must name a system time zone, or
            // FindSystemTimeZoneById throws, and the zone's own Id is stored.
            set {
                if (string.IsNullOrWhiteSpace(value)) {
                    _timeZoneId = null;
                }
                else {
                    TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(value);
                    _timeZoneId = zone.Id;
                }
            }
        }

        public IEnumerator<TopicDataCollection> GetEnumerator() {
            return TopicDataDictionary.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return TopicDataDictionary.Values.GetEnumerator();
        }

        public DeviceDataCollection() {
            Initialize();
        }

        [OnDeserialized]
        private void Initialize(StreamingContext context) {
            Initialize();
        }

        private void Initialize() {
            _addSyncLock = new object();
        }

        /// <summary>
        /// Chains to the parameterless constructor to get the lock, then creates the empty topic
        /// dictionary.
        /// </summary>
        public DeviceDataCollection(long logicalDeviceId)
            : this() {
            TopicDataDictionary = new Dictionary<long, TopicDataCollection>();
            LogicalDeviceId = logicalDeviceId;
        }

        public long Count
        {
            // Sums the value counts over all topics, so topics holding 3 and 5 values give 8, and
            // no topics give 0.
            get { return this.Select<TopicDataCollection, long>(topic => topic.Count).Sum(); }
        }

        public TopicDataCollection this[long topicId]
        {
            get { return TopicDataDictionary[topicId]; }
        }

        public void Add(long topicId, TimeValuePair value) {
            TopicDataCollection topicData;

            // The lock covers only finding or inserting the topic entry, so two callers adding the
            // same new topic id share one entry. The append below runs outside the lock.
            lock(_addSyncLock) {
                if(!TopicDataDictionary.TryGetValue(topicId, out topicData)) {
                    topicData = new TopicDataCollection(topicId);
                    TopicDataDictionary.Add(topicId, topicData);
                }
            }
            topicData.Add(value);
        }

        public bool Contains(long topicId) {
            return TopicDataDictionary.ContainsKey(topicId);
        }

        internal void Add(long topicId) {
            lock (_addSyncLock)
            {
                if (!TopicDataDictionary.TryGetValue(topicId, out TopicDataCollection topicData))
                {
                    topicData = new TopicDataCollection(topicId);
                    TopicDataDictionary.Add(topicId, topicData);
                }
            }
        }
    }
}
