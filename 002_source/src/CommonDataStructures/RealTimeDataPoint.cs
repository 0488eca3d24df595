/*
 * Carries one real-time sample: its time, an untyped value, an age in milliseconds, a UTC status
 * time, and quality and response-status strings. All are serialized under fixed contract names.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
    [Serializable]
    [DataContract(Namespace = "http://timeseries-vendor.example/power/services/2012/01/CommonDataStructures", Name = "RealTimeDataPoint")]
    public class RealTimeDataPoint
    {
        public RealTimeDataPoint()
        {
        }

        /// <summary>
        /// Every member has Order 0, so the data contract serializer writes them in alphabetical
        /// order by name.
        /// </summary>
        [DataMember(Name = "Time", Order = 0)]
        public DateTime Time { get; set; }

        /// <summary>
        /// The property is typed as object, so whatever runtime type is stored here must be one the
        /// data contract serializer can handle.
        /// </summary>
        [DataMember(Name = "Value", Order = 0)]
        public object Value { get; set; }

        [DataMember(Name = "AgeMS", Order = 0)]
        public int AgeMS { get; set; }

        [DataMember(Name = "StatusTimeUtc", Order = 0)]
        public DateTime StatusTimeUtc { get; set; }

        [DataMember(Name = "Quality", Order = 0)]
        public string Quality { get; set; }

        [DataMember(Name = "ResponseStatus", Order = 0)]
        public string ResponseStatus { get; set; }
    }
}
