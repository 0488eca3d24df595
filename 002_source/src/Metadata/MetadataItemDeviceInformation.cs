using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Metadata
{
    /// <summary>
    /// Represents data describing a single device.
    /// </summary>
    [DataContract(Namespace = "http://services.example/power/services/2012/01/Metadata", Name = "MetadataItemDeviceInfo", IsReference = true)]
    public class MetadataItemDeviceInformation
    {
        /// <summary>
        /// Gets or sets the Device Group.
        /// </summary>
        [DataMember(Name = "DeviceGroup")]
        public string DeviceGroup { get; set; }

        /// <summary>
        /// Gets or sets the Device Name.
        /// </summary>
        [DataMember(Name = "DeviceName")]
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the System Name.
        /// </summary>
        [DataMember(Name = "SystemName")]
        public string SystemName { get; set; }

        /// <summary>
        /// Gets or sets DeviceTargetId.
        /// </summary>
        [DataMember(Name = "DeviceTargetId")]
        public long DeviceTargetId { get; set; }

        /// <summary>
        /// Gets or sets whether IsRealTime.
        /// </summary>
        [DataMember(Name = "IsRealTime")]
        public bool IsRealTime { get; set; }

        /// <summary>
        /// Gets or sets whether IsHistorical;
        /// </summary>
        [DataMember(Name = "IsHistorical")]
        public bool IsHistorical { get; set; }

        /// <summary>
        /// Gets or sets the device type.
        /// </summary>
        [DataMember(Name = "DeviceType")]
        public string DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the device type display.
        /// </summary>
        [DataMember(Name = "DeviceTypeDisplay")]
        public string DeviceTypeDisplay { get; set; }

        /// <summary>
        /// Gets or sets the time zone Id of this device.
        /// </summary>
        [DataMember(Name = "TimeZoneId")]
        public string TimeZoneId { get; set; }

        /// <summary>
        /// Gets or sets the team ids.
        /// </summary>
        [DataMember(Name = "TeamIds")]
        public IEnumerable<Guid> TeamIds { get; set; }
    }
}
