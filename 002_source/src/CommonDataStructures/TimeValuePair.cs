using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
	/// <summary>
	/// Represents a value plus the time that it was recorded.
	/// </summary>
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/CommonDataStructures", Name = "TimeValuePair")]
	[Serializable]
	public struct TimeValuePair
	{
		/// <summary>
		/// The department specific error code (or 0 if no error occurred).
		/// </summary>
		[DataMember(Name = "ErrorCode", Order = 0)]
		public int ErrorCode { get; set; }
		/// <summary>
		/// The department specific error reason description (or <b>null</b> if no error occurred).
		/// </summary>
		[DataMember(Name = "ErrorReason", Order = 0)]
		public string ErrorReason { get; set; }
		/// <summary>
		/// The quality state of the data.
		/// </summary>
		[DataMember(Name = "Quality", Order = 0)]
		public DataQuality Quality { get; set; }
		/// <summary>
		/// The time that the <see cref="Value"/> was recorded in UTC Ticks.
		/// </summary>
		[DataMember(Name = "TimestampUtc", Order = 0)]
		public Timestamp TimestampUtc { get; set; }
		/// <summary>
		/// The values.
		/// </summary>
		[DataMember(Name = "Value", Order = 0)]
		public double Value { get; set; }

		
		/// <summary>
		/// A boxed value of another type, or null, compares unequal.
		/// </summary>
		public override bool Equals( object obj ) {
			return obj is TimeValuePair && Equals( (TimeValuePair)obj );
		}

		/// <summary>
		/// Determines whether the specified <paramref name="other"/> <see cref="TimeValuePair"/> object is equal to the current 
		/// <see cref="TimeValuePair"/> object.
		/// </summary>
		/// <param name="other">The <see cref="TimeValuePair"/> to compare with the public current object.</param>
		/// <returns>true if the specified <see cref="TimeValuePair"/> is equal to the current <see cref="TimeValuePair"/>; 
		/// otherwise, false.
		/// </returns>
		public bool Equals( TimeValuePair other ) {
			// ErrorCode and ErrorReason take no part in equality. Value uses ==, so a pair whose
			// Value is NaN is not equal even to itself.
			return Quality == other.Quality && TimestampUtc == other.TimestampUtc && Value == other.Value;
		}

		/// <summary>
		/// A hash function for <see cref="TimeValuePair"/>.
		/// </summary>
		/// <returns>A hash code for being used in hash tables.</returns>
		public override int GetHashCode() {
			// Overflow from the multiplications wraps instead of throwing under checked builds.
			unchecked {
				// Hashes exactly the three fields Equals compares, and the two must stay in step.
				int hash = Quality.GetHashCode();
				hash = ( hash * 397 ) ^ System.Collections.Generic.EqualityComparer<Timestamp>.Default.GetHashCode( TimestampUtc );
				hash = ( hash * 397 ) ^ Value.GetHashCode();
				return hash;
			}
		}

		/// <summary>
		/// Equality operator.
		/// </summary>
		/// <param name="leftHandSide">The fist <see cref="TimeValuePair"/> to compare.</param>
		/// <param name="rightHandSide">The second <see cref="TimeValuePair"/> to compare.</param>
		/// <returns>true if the specified <see cref="TimeValuePair"/> objects are equal; otherwise, false.
		/// </returns>
		public static bool operator ==( TimeValuePair leftHandSide, TimeValuePair rightHandSide ) {
			return leftHandSide.Equals( rightHandSide );
		}

		/// <summary>
		/// Inequality operator.
		/// </summary>
		/// <param name="leftHandSide">The fist <see cref="TimeValuePair"/> to compare.</param>
		/// <param name="rightHandSide">The second <see cref="TimeValuePair"/> to compare.</param>
		/// <returns>true if the specified <see cref="TimeValuePair"/> objects are not equal; otherwise, false.
		/// </returns>
		public static bool operator !=( TimeValuePair leftHandSide, TimeValuePair rightHandSide ) {
			return !leftHandSide.Equals( rightHandSide );
		}

		/// <summary>
		/// Chaining to this() lets the auto-properties be assigned in a struct constructor.
		/// ErrorCode starts at 0 and ErrorReason at null.
		/// </summary>
		public TimeValuePair(Timestamp timestampUtc, double value, DataQuality quality): this() {
			this.TimestampUtc = timestampUtc;
			this.Value = value;
			this.Quality = quality;
		}

		/// <summary>
		/// Quality defaults to DataQuality.Unknown.
		/// </summary>
		public TimeValuePair(Timestamp timestampUtc, double value): this(timestampUtc, value, DataQuality.Unknown) {

		}
	}
}
