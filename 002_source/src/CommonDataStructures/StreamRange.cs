using System.Runtime.Serialization;
using System;

namespace Framework.Interfaces.CommonDataStructures
{
    /// <summary>
    /// Defines a structure useful for describing a data range Epoch.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://timeseries-vendor.example/power/services/2012/01/CommonDataStructures", Name = "StreamRange")]
    public struct StreamRange
    {
        /// <summary>
        /// Orders 0 to 3 fix the element sequence as device, topic, start, end.
        /// </summary>
        [DataMember(Name = "LogicalDeviceId", Order = 0)]
        public long LogicalDeviceId { get; set; }

        [DataMember(Name = "TopicId", Order = 1)]
        public long TopicId { get; set; }

        [DataMember(Name = "StartTime", Order = 2)]
        public Timestamp StartTime { get; set; }

        [DataMember(Name = "EndTime", Order = 3)]
        public Timestamp EndTime { get; set; }

        #region Equality
        /// <summary>
        /// Returns a flag indicating whether this DataRange is equal to the given object.
        /// </summary>
        /// <param name="obj">An object.</param>
        /// <returns>True if the object is a DataRange and is equal to this DataRange,
        /// otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // Only a boxed StreamRange can match. Null or any other type gives false.
            return
                obj is StreamRange && Equals((StreamRange)obj);
        }

        /// <summary>
        /// Returns a flag indicating whether this DataRange is equal to the
        /// given DataRange.
        /// </summary>
        /// <param name="other">A DataRange structure.</param>
        /// <returns>True if this DataRange (self) equals other, otherwise false.
        /// </returns>
        public bool Equals(StreamRange other)
        {
            // Two ranges are equal only when all four fields match. The time comparison uses
            // Timestamp's own == operator.
            return
                LogicalDeviceId == other.LogicalDeviceId &&
                TopicId == other.TopicId &&
                StartTime == other.StartTime &&
                EndTime == other.EndTime;
        }

        /// <summary>
        /// Returns a hash code for the value.
        /// </summary>
        /// <returns>An integer hash code value.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a flag indicating whether the left-side, right-side, or none of the two
        /// DataRange structures are equal.
        /// </summary>
        /// <param name="leftHandSide">A DataRange structure.</param>
        /// <param name="rightHandSide">Another DataRange structure.</param>
        /// <returns>True if leftHandSide equals rightHandSide, otherwise false.</returns>
        public static bool operator ==(StreamRange leftHandSide, StreamRange rightHandSide)
        {
            return leftHandSide.Equals(rightHandSide);
        }

        /// <summary>
        /// Returns a flag indicating whether two DataRange structures are not equal.
        /// </summary>
        /// <param name="leftHandSide">A DataRange structure.</param>
        /// <param name="rightHandSide">Another DataRange structure.</param>
        /// <returns>True if leftHandSide does not equal rightHandSide, otherwise false.</returns>
        public static bool operator !=(StreamRange leftHandSide, StreamRange rightHandSide)
        {
            // Negates Equals directly, so it always agrees with ==.
            return !leftHandSide.Equals(rightHandSide);
        }
        #endregion

        /// <summary>
        /// Chaining to this() zero-fills the struct first. C# requires this before auto-property
        /// setters can be used inside a struct constructor.
        /// </summary>
        public StreamRange(long logicalDeviceId, long topicId, Timestamp startTime, Timestamp endTime)
            : this()
        {
            LogicalDeviceId = logicalDeviceId;
            TopicId = topicId;
            StartTime = startTime;
            EndTime = endTime;
        }
    }
}
