/*
 * Holds one device entry for the data-series selection control as a serializable data contract:
 * its numeric id, names, type labels, real-time and historical flags, team ids and time zone id.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
    [Serializable]
    [DataContract]
    public class DataSeriesControlDevice
    {
        /// <summary>
        /// Sets only the id and the two names. DeviceType, DeviceTypeDisplay, TeamIds and
        /// TimeZoneId stay null, and both flags stay false, until a caller assigns them.
        /// </summary>
        public DataSeriesControlDevice(long deviceId, string deviceName, string systemName)
        {
            DeviceId = deviceId;
            DeviceName = deviceName;
            SystemName = systemName;
        }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string SystemName { get; set; }

        [DataMember]
        public long DeviceId { get; set; }

        [DataMember]
        public string DeviceType { get; set; }

        [DataMember]
        public string DeviceTypeDisplay { get; set; }

        /// <summary>
        /// IsRealTime and IsHistorical are separate flags, so a device may have both set, only one,
        /// or neither.
        /// </summary>
        [DataMember]
        public bool IsRealTime { get; set; }

        [DataMember]
        public bool IsHistorical { get; set; }

        /// <summary>
        /// Maintaining a collection of team IDs significantly
        /// reduces the need to later retrieve the full team.
        /// </summary>
        [DataMember]
        public IEnumerable<Guid> TeamIds { get; set; }

        [DataMember]
        public string TimeZoneId { get; set; }
    }
}
