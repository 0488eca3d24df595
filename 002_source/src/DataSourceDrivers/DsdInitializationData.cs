using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;

namespace Framework.Interfaces.DataSourceDrivers
{
    /// <summary>
    /// This class represents all of the initialization data that needs to be transfered to a Data Source Driver
    /// so that it will be able to bootup and start collecting data.
    /// </summary>
    [DataContract(Namespace = "http://application-modules.com/power/services/2012/01/DataSourceDrivers")]
    [Serializable]
    public class DsdInitializationData
    {
        #region Constructor

        /// <summary>
        /// Instantiates an <see cref="DsdInitializationData"/> object which is a data structure that the DSB can use to
        /// send nformation to a Data Source Driver during initialization.
        /// </summary>
        /// <param name="dataSourceId">The data source id.</param>
        public DsdInitializationData(int dataSourceId)
        {
            // Only this constructor sets the id. Topics and mapping overrides built by the
            // convenience overloads take it, but devices do not.
            _dataSourceId = dataSourceId;
            // The collections exist from construction, so the Add methods below never meet a null
            // collection on an instance built here. The data contract serializer skips
            // constructors, so a deserialized instance holds whatever the payload supplied.
            Devices = new Collection<DsdDevice>();
            Topics = new Collection<DsdTopic>();
            MappingOverrides = new Collection<DsdMappingOverride>();
        }

        #endregion

        #region Fields

        /// <summary>
        /// This is not a data member, so it is not part of the serialized contract.
        /// </summary>
        private readonly int _dataSourceId;

        #endregion

        #region Properties

        /// <summary>
        /// The Devices that belong to this Data Source
        /// </summary>
        [DataMember(Name = "Devices", Order = 0)]
        public Collection<DsdDevice> Devices { get; private set; }

        /// <summary>
        /// The Topics that belong to this Data Source.
        /// </summary>
        [DataMember(Name = "Topics", Order = 0)]
        public Collection<DsdTopic> Topics { get; private set; }

        /// <summary>
        /// Topic Id overrides that correspond to the Standard Topic Ids and Data Source Topic Ids For this Data Source.
        /// </summary>
        [DataMember(Name = "MappingOverrides", Order = 0)]
        public Collection<DsdMappingOverride> MappingOverrides { get; private set; }

        #endregion

        #region Public Interface

        /// <summary>
        /// Adds a DsdDevice.
        /// </summary>
        /// <param name="device">The DsdDevice to add.</param>
        public void AddDevice(DsdDevice device)
        {
            // Null is refused up front so the dictionary helpers below never dereference a null
            // entry.
            if (device == null)
                throw new ArgumentNullException("device");

            // Duplicates are not detected here. A repeated id only fails later, when one of the
            // device dictionary methods builds its map.
            Devices.Add(device);
        }

        /// <summary>
        /// Adds a DsdDevice.
        /// </summary>
        /// <param name="standardDeviceId">The standard device id.</param>
        /// <param name="dataSourceDeviceId">The data source device id.</param>
        /// <param name="dataSourceDeviceDescription">The data source device description.</param>
        /// <param name="active">if set to <c>true [active]</c>.</param>
        /// <param name="timeZoneId">The time zone id.</param>
        public void AddDevice(long standardDeviceId, string dataSourceDeviceId, string dataSourceDeviceDescription, bool active, string timeZoneId)
        {
            // The device is not stamped with _dataSourceId; only topics and mapping overrides
            // receive it.
            AddDevice(new DsdDevice(standardDeviceId, dataSourceDeviceId, dataSourceDeviceDescription, active, timeZoneId));
        }

        /// <summary>
        /// Adds a DsdDevice.
        /// </summary>
        /// <param name="standardDeviceId">The standard device id.</param>
        /// <param name="dataSourceDeviceId">The data source device id.</param>
        /// <param name="dataSourceDeviceDescription">The data source device description.</param>
        /// <param name="active">if set to <c>true [active]</c>.</param>
        /// <param name="timeZoneId">The time zone id.</param>
        public void AddDevice(long standardDeviceId, long dataSourceDeviceId, string dataSourceDeviceDescription, bool active, string timeZoneId)
        {
            // The long id becomes its decimal string, so 42 becomes "42". Long and string ids then
            // share one string representation.
            AddDevice(standardDeviceId, dataSourceDeviceId.ToString(), dataSourceDeviceDescription, active, timeZoneId);
        }

        /// <summary>
        /// Adds a <see cref="DsdTopic"/>.
        /// </summary>
        /// <param name="topic">The topic.</param>
        public void AddTopic(DsdTopic topic)
        {
            // Same null guard as AddDevice, so the topic dictionaries never meet a null entry.
            if (topic == null)
                throw new ArgumentNullException("topic");

            // There is no duplicate check. ToDictionary below throws if two topics share a
            // standard id or a representation.
            Topics.Add(topic);
        }

        /// <summary>
        /// Adds a <see cref="DsdTopic"/>.
        /// </summary>
        /// <param name="standardTopicId">The standard topic id.</param>
        /// <param name="dataSourceTopicId">The data source topic id.</param>
        /// <param name="dataSourceTopicDescription">The data source topic description.</param>
        /// <param name="standardUnitId">The standard unit id.</param>
        /// <param name="dataSourceUnitId">The data source unit id.</param>
        /// <param name="active">if set to <c>true [active]</c>.</param>
        public void AddTopic(long standardTopicId, string dataSourceTopicId, string dataSourceTopicDescription, int standardUnitId, int dataSourceUnitId, bool active)
        {
            // The topic always takes this instance's data source id. This overload cannot attach a
            // topic to another source.
            AddTopic(new DsdTopic(standardTopicId, _dataSourceId, dataSourceTopicId, dataSourceTopicDescription, standardUnitId, dataSourceUnitId, active));
        }

        /// <summary>
        /// Adds a <see cref="DsdTopic"/>.
        /// </summary>
        /// <param name="standardTopicId">The standard topic id.</param>
        /// <param name="dataSourceTopicId">The data source topic id.</param>
        /// <param name="dataSourceTopicDescription">The data source topic description.</param>
        /// <param name="standardUnitId">The standard unit id.</param>
        /// <param name="dataSourceUnitId">The data source unit id.</param>
        /// <param name="active">if set to <c>true [active]</c>.</param>
        public void AddTopic(long standardTopicId, long dataSourceTopicId, string dataSourceTopicDescription, int standardUnitId, int dataSourceUnitId, bool active)
        {
            // Converts the long id with ToString before delegating, as the device overload does.
            AddTopic(standardTopicId, dataSourceTopicId.ToString(), dataSourceTopicDescription, standardUnitId, dataSourceUnitId, active);
        }

        /// <summary>
        /// Adds a <see cref="DsdMappingOverride"/>.
        /// </summary>
        /// <param name="mappingOverride">The mapping override.</param>
        public void AddMappingOverride(DsdMappingOverride mappingOverride)
        {
            // Null is refused so MappingOverrides never holds a null entry.
            if (mappingOverride == null)
                throw new ArgumentNullException("mappingOverride");

            // Overrides are kept in insertion order, with no de-duplication.
            MappingOverrides.Add(mappingOverride);
        }

        /// <summary>
        /// Adds a <see cref="DsdMappingOverride"/>.
        /// </summary>
        /// <param name="standardDeviceId">The standard device id.</param>
        /// <param name="standardTopicId">The standard topic id.</param>
        /// <param name="dataSourceDeviceRepresentation">The data source device representation.</param>
        /// <param name="dataSourceTopicRepresentation">The data source topic representation.</param>
        public void AddMappingOverride(long standardDeviceId, long standardTopicId, long dataSourceDeviceRepresentation, long dataSourceTopicRepresentation)
        {
            // Both representations become strings and go through the string and string overload,
            // which is the only one that builds the override.
            AddMappingOverride(standardDeviceId, standardTopicId, dataSourceDeviceRepresentation.ToString(), dataSourceTopicRepresentation.ToString());
        }

        /// <summary>
        /// Adds a <see cref="DsdMappingOverride"/>.
        /// </summary>
        /// <param name="standardDeviceId">The standard device id.</param>
        /// <param name="standardTopicId">The standard topic id.</param>
        /// <param name="dataSourceDeviceRepresentation">The data source device representation.</param>
        /// <param name="dataSourceTopicRepresentation">The data source topic representation.</param>
        public void AddMappingOverride(long standardDeviceId, long standardTopicId, string dataSourceDeviceRepresentation, long dataSourceTopicRepresentation)
        {
            // Only the topic representation needs converting before reaching the string and string
            // overload.
            AddMappingOverride(standardDeviceId, standardTopicId, dataSourceDeviceRepresentation, dataSourceTopicRepresentation.ToString());
        }

        /// <summary>
        /// Adds a <see cref="DsdMappingOverride"/>.
        /// </summary>
        /// <param name="standardDeviceId">The standard device id.</param>
        /// <param name="standardTopicId">The standard topic id.</param>
        /// <param name="dataSourceDeviceRepresentation">The data source device representation.</param>
        /// <param name="dataSourceTopicRepresentation">The data source topic representation.</param>
        public void AddMappingOverride(long standardDeviceId, long standardTopicId, long dataSourceDeviceRepresentation, string dataSourceTopicRepresentation)
        {
            // Only the device representation needs converting before reaching the string and
            // string overload.
            AddMappingOverride(standardDeviceId, standardTopicId, dataSourceDeviceRepresentation.ToString(), dataSourceTopicRepresentation);
        }

        /// <summary>
        /// Adds a <see cref="DsdMappingOverride"/>.
        /// </summary>
        /// <param name="standardDeviceId">The standard device id.</param>
        /// <param name="standardTopicId">The standard topic id.</param>
        /// <param name="dataSourceDeviceRepresentation">The data source device representation.</param>
        /// <param name="dataSourceTopicRepresentation">The data source topic representation.</param>
        public void AddMappingOverride(long standardDeviceId, long standardTopicId, string dataSourceDeviceRepresentation, string dataSourceTopicRepresentation)
        {
            // 0 for the mappingOverrideId assumes that the adding of this specific mapping override to the DSD will be done from the client software
            // and not the DataSource driver, because there is suppsed to be persistance of this data in the DataSourceAdministration database, and
            // all of these ids will be set.
            AddMappingOverride(new DsdMappingOverride(0, _dataSourceId, standardDeviceId, standardTopicId, dataSourceDeviceRepresentation, dataSourceTopicRepresentation));
        }

        /// <summary>
        /// Gets the standard to data source topic dictionary.
        /// </summary>
        /// <returns></returns>
        public Dictionary<long, string> GetStandardToDataSourceTopicDictionary()
        {
            // A new dictionary is built on every call, so later additions do not appear in one
            // already returned. ToDictionary throws ArgumentException if two topics share a
            // StandardTopicId.
            return Topics.ToDictionary(o => o.StandardTopicId, o => o.DataSourceTopicRepresentation);
        }

        /// <summary>
        /// Gets the data source to standard topic dictionary.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, long> GetDataSourceToStandardTopicDictionary()
        {
            // A repeated representation throws ArgumentException, and a null representation throws
            // ArgumentNullException.
            return Topics.ToDictionary(o => o.DataSourceTopicRepresentation, o => o.StandardTopicId);
        }

        /// <summary>
        /// Gets the standard to data source device dictionary.
        /// </summary>
        /// <returns></returns>
        public Dictionary<long, string> GetStandardToDataSourceDeviceDictionary()
        {
            // Throws ArgumentException if two devices share a DeviceId. The result is a snapshot
            // like the topic maps.
            return Devices.ToDictionary(o => o.DeviceId, o => o.DataSourceDeviceRepresentation);
        }

        /// <summary>
        /// Gets the data source to standard device dictionary.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, long> GetDataSourceToStandardDeviceDictionary()
        {
            // A null or repeated representation throws, so two standard devices cannot map to one
            // data source device here.
            return Devices.ToDictionary(o => o.DataSourceDeviceRepresentation, o => o.DeviceId);
        }

        #endregion
    }
}
