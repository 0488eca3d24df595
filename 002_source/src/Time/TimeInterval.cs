/*
 * A data contract value for a span between two DateTimeOffset instants, with each end marked
 * inclusive or exclusive. It is set only through its constructors and compared by value, so equal
 * intervals also get equal hash codes.
 */
namespace Framework.Interfaces.Time
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// An interval between two instants, each end included or excluded.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = NamespaceInfo.NamespaceV1, Name = "TimeInterval")]
    public class TimeInterval : IEquatable<TimeInterval>
    {
        /// <summary>
        /// Copies the four values; the original must not be null.
        /// </summary>
        public TimeInterval(TimeInterval original)
            : this(original.Start, original.End, original.StartPointIsInclusive, original.EndPointIsInclusive)
        {
        }

        public TimeInterval(DateTimeOffset start, DateTimeOffset end, bool startPointIsInclusive, bool endPointIsInclusive)
        {
            Start = start;
            End = end;
            StartPointIsInclusive = startPointIsInclusive;
            EndPointIsInclusive = endPointIsInclusive;
        }

        /// <summary>
        /// An interval between two times of the given zone (UTC times are converted to it).
        /// </summary>
        public TimeInterval(DateTime start, DateTime end, TimeZoneInfo timeZone, bool startPointIsInclusive, bool endPointIsInclusive)
            : this(InZone(start, timeZone), InZone(end, timeZone), startPointIsInclusive, endPointIsInclusive)
        {
        }

        [DataMember(Name = "Start", Order = 0)]
        public DateTimeOffset Start { get; private set; }

        [DataMember(Name = "End", Order = 1)]
        public DateTimeOffset End { get; private set; }

        [DataMember(Name = "StartPointIsInclusive", Order = 2)]
        public bool StartPointIsInclusive { get; private set; }

        [DataMember(Name = "EndPointIsInclusive", Order = 3)]
        public bool EndPointIsInclusive { get; private set; }

        public bool Equals(TimeInterval other)
        {
            // DateTimeOffset equality compares UTC instants, so ends that are the same instant
            // under different offsets count as equal.
            return other != null && Start == other.Start && End == other.End
                && StartPointIsInclusive == other.StartPointIsInclusive && EndPointIsInclusive == other.EndPointIsInclusive;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TimeInterval);
        }

        public override int GetHashCode()
        {
            // DateTimeOffset hash codes also follow the UTC instant, which keeps this consistent
            // with Equals; the two flags go in separate bits.
            return Start.GetHashCode() ^ (End.GetHashCode() * 31) ^ (StartPointIsInclusive ? 1 : 0) ^ (EndPointIsInclusive ? 2 : 0);
        }

        private static DateTimeOffset InZone(DateTime time, TimeZoneInfo timeZone)
        {
            if (timeZone == null)
            {
                throw new ArgumentNullException("timeZone");
            }
            if (time.Kind == DateTimeKind.Utc)
            {
                // A UTC time becomes the same instant shown in the zone: 12:00 UTC in a +02:00
                // zone gives 14:00 +02:00.
                return TimeZoneInfo.ConvertTime(new DateTimeOffset(time), timeZone);
            }
            // Any other time is read as wall-clock time in the zone. The Kind is cleared because a
            // Local time paired with an offset other than the machine's would make the
            // DateTimeOffset constructor throw.
            var local = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
            return new DateTimeOffset(local, timeZone.GetUtcOffset(local));
        }
    }
}
