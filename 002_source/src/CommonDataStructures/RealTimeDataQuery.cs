/*
 * Describes a real-time data request: a session id, a refresh interval in seconds, and the
 * RealTimeDataQueryPair items to read. It is serialized under fixed contract names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
    [Serializable]
    [DataContract(Namespace = "http://timeseries-vendor.example/power/services/2012/01/CommonDataStructures", Name = "RealTimeDataQuery")]
    public class RealTimeDataQuery
    {
        /// <summary>
        /// Leaves Pairs null and RefreshIntervalSeconds at zero until a caller sets them.
        /// </summary>
        public RealTimeDataQuery()
        {
        }

        [DataMember(Name = "SessionId", Order = 0)]
        public string SessionId { get; set; }

        /// <summary>
        /// No range check is made, so zero or negative values pass through as given.
        /// </summary>
        [DataMember(Name = "RefreshIntervalSeconds", Order = 0)]
        public int RefreshIntervalSeconds { get; set; }

        /// <summary>
        /// Typed as IEnumerable, so a lazily evaluated sequence assigned here is enumerated only
        /// when serialized.
        /// </summary>
        [DataMember(Name = "Pairs", Order = 0)]
        [SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public IEnumerable<RealTimeDataQueryPair> Pairs { get; set; }
    }
}
