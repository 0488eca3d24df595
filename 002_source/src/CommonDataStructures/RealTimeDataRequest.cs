/*
 * Describes a request for real-time data by listing device and topic ids, a session id and refresh
 * settings. It is serialized under a fixed data contract name and namespace, so its wire form does
 * not depend on the CLR type's name or namespace.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures {
    /// <summary>
    /// Represents a request for real time data.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://contracts.example/power/services/2012/01/CommonDataStructures", Name = "RealTimeDataRequest")]
    public class RealTimeDataRequest {
        public RealTimeDataRequest() {
            DeviceTopicListFormat = false;
        }

        /// <summary>
        /// Every member has Order 0, so DataContractSerializer writes them in alphabetical order of
        /// their names rather than in declaration order.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        [DataMember(Name = "StandardDeviceIds", Order = 0)]
        public long[] StandardDeviceIds { get; set; }

        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        [DataMember(Name = "StandardTopicIds", Order = 0)]
        public long[] StandardTopicIds { get; set; }

        [DataMember(Name = "SessionId", Order = 0)]
        public string SessionId { get; set; }

        [DataMember(Name = "RefreshIntervalSeconds", Order = 0)]
        public int RefreshIntervalSeconds { get; set; }

        [DataMember(Name = "RefreshImmediately", Order = 0)]
        public bool RefreshImmediately { get; set; }

        [DataMember(Name = "DeviceTopicListFormat", Order = 0)]
        public bool DeviceTopicListFormat { get; set; }
    }
}
