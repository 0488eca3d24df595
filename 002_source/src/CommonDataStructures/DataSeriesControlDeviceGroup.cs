/*
 * Collects devices under a group key and name, keeping them in insertion order in a list that
 * serializes as a data contract. Devices enter through AddDevice, either from a
 * MetadataItemDeviceInformation or from explicit fields. The metadata overload unpacks its fields
 * and hands them to the field overload, which alone builds and appends entries. A device is
 * appended only when its name is non-empty and its id is not already in Devices, so the first
 * entry for an id wins.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using Framework.Interfaces.Metadata;

namespace Framework.Interfaces.CommonDataStructures {
    /// <summary>
    /// Represents a group of devices for the data series control.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DataSeriesControlDeviceGroup {
        public DataSeriesControlDeviceGroup(string deviceGroupKey, string deviceGroupName) {
            DeviceGroupKey = deviceGroupKey;
            DeviceGroupName = deviceGroupName;
            // Starts empty so AddDevice can append straight away.
            Devices = new List<DataSeriesControlDevice>();
        }

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "For performance, we need to provide direct access to the collection.")]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "We need an ordered list here.")]
        [DataMember]
        public List<DataSeriesControlDevice> Devices { get; set; }

        [DataMember]
        public string DeviceGroupKey { get; set; }

        [DataMember]
        public string DeviceGroupName { get; set; }

        public void AddDevice(long deviceId, MetadataItemDeviceInformation deviceInfo) {
            if (deviceInfo == null) return;
            // A null metadata item adds nothing. The type argument falls back to DeviceTypeDisplay
            // when DeviceType is null or empty, while the display argument is DeviceType exactly
            // as given.
            AddDevice(deviceId,
                      deviceInfo.SystemName,
                      deviceInfo.DeviceName,
                      string.IsNullOrEmpty(deviceInfo.DeviceType) ? deviceInfo.DeviceTypeDisplay : deviceInfo.DeviceType,
                      deviceInfo.DeviceType,
                      deviceInfo.IsRealTime,
                      deviceInfo.IsHistorical,
                      deviceInfo.TimeZoneId,
                      deviceInfo.TeamIds);
        }

        public void AddDevice(long deviceId,
                              string systemName,
                              string deviceName,
                              string deviceType,
                              string deviceTypeDisplay,
                              bool isRealTime,
                              bool isHistorical,
                              string timeZoneId,
                              IEnumerable<System.Guid> teamIds) {
            if(string.IsNullOrEmpty(deviceName)) return;
            // This is a linear scan over Devices, and a later call with an id already present is
            // ignored even if its other fields differ. For example, adding id 7 named "A" and then
            // id 7 named "B" keeps only "A".
            if (Devices.Where(x => x.DeviceId == deviceId).FirstOrDefault() == null) {
                var device = new DataSeriesControlDevice(deviceId, deviceName, systemName) {
                    DeviceType = deviceType,
                    DeviceTypeDisplay = deviceTypeDisplay,
                    IsRealTime = isRealTime,
                    IsHistorical = isHistorical,
                    TimeZoneId = timeZoneId,
                    TeamIds = teamIds
                };
                Devices.Add(device);
            }
        }
    }
}
