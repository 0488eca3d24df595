using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures {
    /// <summary>
    /// Container which holds 0..N <see cref="DeviceDataCollection"/>s divided into categories.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://contracts.example/power/services/2012/01/CommonDataStructures", Name = "DeviceCollection")]
    public class DeviceCollection : IEnumerable<DeviceDataCollection> {
        /// <summary>
        /// Keyed by LogicalDeviceId. Add keeps key and LogicalDeviceId equal, but direct writes to
        /// this dictionary can make them differ.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Dictionary<long, DeviceDataCollection> Devices { get; set; }

        /// <summary>
        /// Yields the dictionary's values, so the order is whatever Dictionary gives, not a sorted
        /// order.
        /// </summary>
        public IEnumerator<DeviceDataCollection> GetEnumerator() {
            return Devices.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }

        public DeviceCollection() {
            Devices = new Dictionary<long, DeviceDataCollection>();
        }

        /// <summary>
        /// Gets the values by "<em>logical</em>" device id.
        /// </summary>
        /// <param name="logicalDeviceId">The "<em>logical</em>" device id.</param>
        /// <returns>The device's values.</returns>
        public DeviceDataCollection this[long logicalDeviceId] {
            // An unknown id throws KeyNotFoundException; use TryGet or Contains when the id may be
            // absent.
            get { 
                return Devices[logicalDeviceId];
            } 
        }

        /// <summary>
        /// Counts devices, not the values held inside them.
        /// </summary>
        public long Count {
            get { return Devices.Count; }
        }

        /// <summary>
        /// If <see cref="DeviceDataCollection.LogicalDeviceId"/> is not in <see cref="Devices"/>, the <paramref name="device"/> is added. If 
        /// the <paramref name="device"/>'s key already exists, the value is updated.
        /// </summary>
        /// <param name="device">The device to add.</param>
        public void Add(DeviceDataCollection device) {
            // A null device is ignored. An existing id is overwritten, so the last device added
            // for an id wins.
            if (device != null) {
                Devices[device.LogicalDeviceId] = device;
            }
        }

        /// <summary>
        /// Attempts to get the specified device by <paramref name="logicalDeviceId"/>.
        /// </summary>
        /// <param name="logicalDeviceId">The "logical" device id.</param>
        /// <param name="deviceData">If successful, the device.</param>
        /// <returns><b>true</b> if the device exists; otherwise <b>false</b>.</returns>
        public bool TryGet(long logicalDeviceId, out DeviceDataCollection deviceData) {
            return Devices.TryGetValue(logicalDeviceId, out deviceData);
        }

        /// <summary>
        /// Whether or not <see cref="Devices"/> contains the specified <paramref name="logicalDeviceId"/>.
        /// </summary>
        /// <param name="logicalDeviceId">The "logical" device id.</param>
        /// <returns><b>true</b> if exists; otherwise <b>false</b>.</returns>
        public bool Contains(long logicalDeviceId) {
            return Devices.ContainsKey(logicalDeviceId);
        }

        /// <summary>
        /// Returns false with topicData null when either the device or the topic is missing. A
        /// present device is looked up three times.
        /// </summary>
        public bool TryGet(long logicalDeviceId, long topicId, out TopicDataCollection topicData) {
            topicData = null;
            if(Contains(logicalDeviceId) && this[logicalDeviceId].Contains(topicId)) {
                topicData = this[logicalDeviceId][topicId];
                return true;
            }
            return false;
        }       
    }
}
