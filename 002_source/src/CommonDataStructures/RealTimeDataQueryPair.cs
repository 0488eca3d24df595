/*
 * Names one item in a real-time query by its Source and Measurement strings, plus a hierarchy flag
 * and a UniqueId. It is serialized under fixed contract names.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
    [Serializable]
    [DataContract(Namespace = "http://timeseries-vendor.example/power/services/2012/01/CommonDataStructures", Name = "RealTimeDataQueryPair")]
    public class RealTimeDataQueryPair
    {
        public RealTimeDataQueryPair()
        {
        }

        [DataMember(Name = "Source", Order = 0)]
        public string Source { get; set; }

        [DataMember(Name = "Measurement", Order = 0)]
        public string Measurement { get; set; }

        [DataMember(Name = "IsHierarchyPair", Order = 0)]
        public bool IsHierarchyPair { get; set; }

        /// <summary>
        /// Every member has Order 0, so the serializer writes them in alphabetical order by name.
        /// </summary>
        [DataMember(Name = "UniqueId", Order = 0)]
        public string UniqueId { get; set; }
    }
}
