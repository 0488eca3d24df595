using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.DataSourceBus
{
    /// <summary>
    /// Encapsulates a Device that is exposed by a Data Source object.
    /// </summary>
    [DataContract(Namespace = "http://application-modules.com/power/services/2012/01/DataSourceBus")]
    [Serializable]
    public class DsbDevice
    {
        /// <summary>
        /// Instantiates a <see cref="DsbDevice" />.
        /// </summary>
        /// <param name="deviceId">The device id.</param>
        /// <param name="logicalDeviceId">The logical device id.</param>
        /// <param name="dataSourceId">The data source id.</param>
        /// <param name="dataSourceRepresentation">The data source representation.</param>
        /// <param name="description">The description.</param>
        /// <param name="active">if set to <c>true</c> then the device is considered active.</param>
        /// <param name="timeZoneId">The time zone id.</param>
        public DsbDevice(long deviceId, long logicalDeviceId, int dataSourceId, string dataSourceRepresentation, string description, bool active, string timeZoneId)
        {
            // Each property is set only here or by the data contract serializer, which writes
            // through the private setters without running this constructor.
            DeviceId = deviceId;
            LogicalDeviceId = logicalDeviceId;
            // No argument is checked, so null strings and zero or negative ids are stored as
            // given.
            DataSourceId = dataSourceId;
            // Every member has Order 0, so the wire order is alphabetical by data member name.
            // Renaming a Name changes both the contract and that order.
            DataSourceRepresentation = dataSourceRepresentation;
            Description = description;
            Active = active;
            // TimeZoneId is kept as a plain string; nothing here checks that it names a known
            // zone.
            TimeZoneId = timeZoneId;
        }

        /// <summary>
        /// Gets or sets the device id.
        /// </summary>
        /// <value>
        /// The device id.
        /// </value>
        [DataMember(Name = "DeviceId", Order = 0)]
        public long DeviceId { get; private set; }

        /// <summary>
        /// Gets or sets the logical device id.
        /// </summary>
        /// <value>
        /// The logical device id.
        /// </value>
        [DataMember(Name = "LogicalDeviceId", Order = 0)]
        public long LogicalDeviceId { get; private set; }

        /// <summary>
        /// The standard data source id
        /// </summary>
        [DataMember(Name = "DataSourceId", Order = 0)]
        public int DataSourceId { get; private set; }

        /// <summary>
        /// The data source device representation
        /// </summary>
        [DataMember(Name = "DataSourceRepresentation", Order = 0)]
        public string DataSourceRepresentation { get; private set; }

        /// <summary>
        /// The device description
        /// </summary>
        [DataMember(Name = "Description", Order = 0)]
        public string Description { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="DsbDevice"/> is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if active; otherwise, <c>false</c>.
        /// </value>
        [DataMember(Name = "Active", Order = 0)]
        public bool Active { get; private set; }

        /// <summary>
        /// Gets or sets the time zone id.
        /// </summary>
        /// <value>
        /// The time zone id.
        /// </value>
        [DataMember(Name = "TimeZoneId", Order = 0)]
        public string TimeZoneId { get; private set; }
    }
}
