using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Framework.Interfaces.DataSourceBus
{
    /// <summary>
    /// Represents a Logical Device, and includes all of the physical devices that make up this Logical Device.
    /// </summary>
    [DataContract(Namespace = "http://application-modules.com/power/services/2012/01/DataSourceBus")]
    [Serializable]
    public class DsbLogicalDevice
    {
        /// <summary>
        /// Instantiates a <see cref="DsbLogicalDevice" />
        /// </summary>
        /// <param name="logicalDeviceId">The logical device id.</param>
        /// <param name="name">The name.</param>
        /// <param name="description">The description.</param>
        /// <param name="timeZoneId">The time zone id.</param>
        /// <param name="devices">The devices that make up the inner structure.</param>
        public DsbLogicalDevice(long logicalDeviceId, string name, string description, string timeZoneId, ReadOnlyCollection<DsbDevice> devices)
        {
            // Only this constructor and the data contract serializer can set these values. The
            // serializer does not call this constructor.
            LogicalDeviceId = logicalDeviceId;
            Name = name;
            Description = description;
            // Nothing ties this zone id to the zone ids of the contained devices.
            TimeZoneId = timeZoneId;
            // The collection reference is stored as passed, not copied. A ReadOnlyCollection still
            // shows later changes to the list it wraps, and null is accepted.
            Devices = devices;
        }

        /// <summary>
        /// Gets or sets the logical device id.
        /// </summary>
        /// <value>
        /// The logical device id.
        /// </value>
        [DataMember(Name = "LogicalDeviceId", Order = 0)]
        public long LogicalDeviceId { get; private set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        [DataMember(Name = "Name", Order = 0)]
        public string Name { get; private set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [DataMember(Name = "Description", Order = 0)]
        public string Description { get; private set; }

        /// <summary>
        /// Gets or sets the time zone id.
        /// </summary>
        /// <value>
        /// The time zone id.
        /// </value>
        [DataMember(Name = "TimeZoneId", Order = 0)]
        public string TimeZoneId { get; private set; }

        /// <summary>
        /// Gets or sets the devices.
        /// </summary>
        /// <value>
        /// The devices.
        /// </value>
        [DataMember(Name = "Devices", Order = 0)]
        public ReadOnlyCollection<DsbDevice> Devices { get; private set; }
    }
}
