using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Diagnostics.CodeAnalysis;
using Framework.Interfaces.Metadata;

namespace Framework.Interfaces.CommonDataStructures
{
    [Serializable]
    [DataContract]
    public class DataSeriesControlDeviceResponse
    {
        public DataSeriesControlDeviceResponse()
        {
            // Both maps start empty so AddDevices and LinkTopicToDevices can add to them without
            // null checks.
            DeviceGroups = new Dictionary<string, DataSeriesControlDeviceGroup>();
            DeviceTopics = new Dictionary<long, HashSet<long>>();
        }

        [DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "For performance, we need to provide direct access to the collection.")]
        public Dictionary<string, DataSeriesControlDeviceGroup> DeviceGroups { get; set; }

        [DataMember]
        [SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures", Justification = "For performancem, we must nest these collections (at the expense of readability)")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "For performance, we need to provide direct access to the collection.")]
        public Dictionary<long, HashSet<long>> DeviceTopics { get; set; }

        /// <summary>
        /// Creates nodes of the tree based off of the distinct device groups, a the device parents. There is no topic node, instead it is on the device.
        /// </summary>
        public void AddDevices(IEnumerable<MetadataItemDeviceInformation> deviceInformation)
        {
            if (deviceInformation == null)
            {
                return;
            }

            // Each distinct group name becomes a key of DeviceGroups. A null group name makes
            // Dictionary.Add throw.
            var deviceGroups = deviceInformation.Select(deviceInfo => deviceInfo.DeviceGroup).Distinct();

            foreach (var deviceGroup in deviceGroups)
            {
                // Copied to a local so the deferred query below captures this iteration's group,
                // not a shared loop variable.
                var dg2 = deviceGroup;
                // This query is deferred and rescans the whole input for each group, so cost grows
                // with groups times devices.
                var devicesFlattened =
                    from x in deviceInformation where x.DeviceGroup == dg2 select x;
                var group = new DataSeriesControlDeviceGroup(dg2, dg2);
                foreach (var deviceInfo in devicesFlattened)
                {
                    group.AddDevice(deviceInfo.DeviceTargetId, deviceInfo);
                }
                // Add throws if the key already exists, so a second AddDevices call that repeats a
                // group fails partway.
                DeviceGroups.Add(dg2, group);
            }
        }

        /// <summary>
        /// Links individual topics to devices already added via AddDevices.
        /// </summary>
        /// <param name="deviceIds">Device Ids to associate with a topic.</param>
        /// <param name="topicId">Topic to link to the specified devices.</param>
        /// <remarks>
        /// This operation is performed via link/index since it saves space and memory when responding to UI requests
        /// that will inclide lots and lots of information. Denormalized representations are typically large enough
        /// to cause data series selection controls to load slower and seem sluggish.
        /// </remarks>
        public void LinkTopicToDevices(IEnumerable<long> deviceIds, long topicId)
        {
            if (deviceIds == null)
            {
                return;
            }

            foreach (var deviceId in deviceIds)
            {
                // A device's topic set is created on first use. Any id gets an entry, whether or
                // not AddDevices added it.
                if (!DeviceTopics.ContainsKey(deviceId))
                {
                    DeviceTopics.Add(deviceId, new HashSet<long>());
                }
                // HashSet ignores a topic already linked to this device, so repeated links are
                // harmless.
                DeviceTopics[deviceId].Add(topicId);
            }
        }
    }
}
