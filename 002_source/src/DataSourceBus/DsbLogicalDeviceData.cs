using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.DataSourceBus
{
    /// <summary>
    /// This class is used to communicate logical device information back to the calling client.  For example, if the client is interested in getting
    /// a historical set of data, it will possibly need to know what the device id is from the mapping, so that a real time query is possible.
    /// </summary>
    [DataContract(Namespace = "http://application-modules.com/power/services/2012/01/DataSourceBus")]
    [Serializable]
    public class DsbLogicalDeviceData
    {
        #region Constructors

        /// <summary>
        /// Instantiates a <see cref="DsbLogicalDeviceData"/> object.
        /// </summary>
        public DsbLogicalDeviceData()
        {
        }

        /// <summary>
        /// Instantiates a <see cref="DsbLogicalDeviceData"/> object.
        /// </summary>
        /// <param name="dataSourceDeviceId">The data source device id.</param>
        /// <param name="logicalDeviceId">The logical device id.</param>
        /// <param name="topicId">The topic id.</param>
        /// <param name="timeZoneId">The time zone id.</param>
        public DsbLogicalDeviceData(long dataSourceDeviceId, long logicalDeviceId, long topicId, string timeZoneId)
        {
            // The parameterless constructor leaves every id at zero and TimeZoneId null. This one
            // sets all four at once, and the public setters let either form be filled in later.
            DataSourceDeviceId = dataSourceDeviceId;
            LogicalDeviceId = logicalDeviceId;
            // These members carry no Order, so the data contract writes them alphabetically by
            // Name rather than in declaration order.
            TopicId = topicId;
            TimeZoneId = timeZoneId;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The data source device id
        /// </summary>
        [DataMember(Name = "DataSourceDeviceId")]
        public long DataSourceDeviceId { get; set; }

        /// <summary>
        /// The logical device id
        /// </summary>
        [DataMember(Name = "LogicalDeviceId")]
        public long LogicalDeviceId { get; set; }

        /// <summary>
        /// The topic id
        /// </summary>
        [DataMember(Name = "TopicId")]
        public long TopicId { get; set; }

        /// <summary>
        /// The time zone id
        /// </summary>
        [DataMember(Name = "TimeZoneId")]
        public string TimeZoneId { get; set; }

        #endregion
    }
}
