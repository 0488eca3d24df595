/*
 * Carries one value row for a device and topic, together with its time zone, UTC timestamp and
 * quality, as a serializable value type with value equality.
 */
using System;

namespace Framework.Interfaces.CommonDataStructures {
    [Serializable]
    public struct TransportDataRow {
        public long LogicalId {
            get;
            set;
        }

        public string TimeZoneId {
            get;
            set;
        }

        public DataQuality Quality {
            get;
            set;
        }

        public Timestamp TimestampUtc {
            get;
            set;
        }

        public long TopicId {
            get;
            set;
        }

        public double Value {
            get;
            set;
        }

        /// <summary>
        /// Chaining to this() zero-fills the struct, so its auto-properties may be assigned inside
        /// the constructor.
        /// </summary>
        public TransportDataRow(long logicalId, string timeZoneId, long topicId, Timestamp timestampUtc, double value, DataQuality quality): this() {
            this.LogicalId = logicalId;
            this.TimeZoneId = timeZoneId;
            this.TopicId = topicId;
            this.TimestampUtc = timestampUtc;
            this.Value = value;
            this.Quality = quality;
        }

        public override bool Equals(object obj) {
            return obj is TransportDataRow && this.Equals((TransportDataRow) obj);
        }

        /// <summary>
        /// TimeZoneId is not compared, so rows that differ only in time zone are equal.
        /// </summary>
        public bool Equals(TransportDataRow other) {
            return other.LogicalId == this.LogicalId && other.TopicId == this.TopicId && other.TimestampUtc == this.TimestampUtc && other.Value == this.Value && other.Quality == this.Quality;
        }

        public override int GetHashCode() {
            // Combines the same five fields that Equals compares, so equal rows get equal hashes.
            // The unchecked block lets the multiply by 397 wrap on overflow instead of throwing.
            unchecked {
                int hash = LogicalId.GetHashCode();
                hash = (hash * 397) ^ TopicId.GetHashCode();
                hash = (hash * 397) ^ TimestampUtc.GetHashCode();
                hash = (hash * 397) ^ Value.GetHashCode();
                return (hash * 397) ^ Quality.GetHashCode();
            }
        }

        /// <summary>
        /// Both operators go through Equals, so they compare the same fields.
        /// </summary>
        public static bool operator ==(TransportDataRow leftHandSide, TransportDataRow rightHandSide) {
            return leftHandSide.Equals(rightHandSide);
        }

        public static bool operator !=(TransportDataRow leftHandSide, TransportDataRow rightHandSide) {
            return !leftHandSide.Equals(rightHandSide);
        }
    }
}
