using System;
using System.Runtime.Serialization;
using Framework.Interfaces.CommonDataStructures;

namespace Framework.Interfaces.DataSourceDrivers
{
	/// <summary>
	/// A time span that represents the start and end dates when time series data is available in a Data Source.
	/// </summary>
	[DataContract(Namespace = "http://application-modules.com/power/services/2012/01/DataSourceDrivers")]
	[Serializable]
    public struct DsdSampleAvailabilityTimeSpan
	{
		/// <summary>
		/// Instantiates an DsdSampleAvailabilityTimeSpan.
		/// </summary>
		/// <param name="startDate"></param>
		/// <param name="stopDate"></param>
		public DsdSampleAvailabilityTimeSpan(Timestamp startDate, Timestamp stopDate) : this()
		{
			// Chaining to this() zero-initializes every field before the auto-properties are
			// assigned.
			StartDate = startDate;
			// The stopDate parameter lands in EndDate. Nothing checks the order of the two dates.
			EndDate = stopDate;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		public override bool Equals(object obj)
		{
			// The type test makes null and any other boxed type compare unequal instead of
			// throwing.
			return obj is DsdSampleAvailabilityTimeSpan && Equals((DsdSampleAvailabilityTimeSpan)obj);
		}

		/// <summary>
		/// Determines whether the specified <see cref="DsdSampleAvailabilityTimeSpan"/> is equal to this instance.
		/// </summary>
		public bool Equals(DsdSampleAvailabilityTimeSpan other)
		{
			// Equality is by value on both dates, using Timestamp's == operator.
			return StartDate == other.StartDate && EndDate == other.EndDate;
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Implements the operator ==.
		/// </summary>
		/// <param name="leftHandSide">The left hand side.</param>
		/// <param name="rightHandSide">The right hand side.</param>
		public static bool operator ==(DsdSampleAvailabilityTimeSpan leftHandSide, DsdSampleAvailabilityTimeSpan rightHandSide)
		{
			// Both operators delegate to Equals(DsdSampleAvailabilityTimeSpan), so they always
			// agree with it.
			return leftHandSide.Equals(rightHandSide);
		}

		/// <summary>
		/// Implements the operator !=.
		/// </summary>
		/// <param name="leftHandSide">The left hand side.</param>
		/// <param name="rightHandSide">The right hand side.</param>
		/// <returns>
		/// The result of the operator.
		/// </returns>
		public static bool operator !=(DsdSampleAvailabilityTimeSpan leftHandSide, DsdSampleAvailabilityTimeSpan rightHandSide)
		{
			return !leftHandSide.Equals(rightHandSide);
		}
		
		/// <summary>
        /// Gets the start date.
        /// </summary>
        [DataMember(Name = "StartDate", Order = 0)]
        public Timestamp StartDate { get; private set; }

        /// <summary>
        /// Gets the end date.
        /// </summary>
        [DataMember(Name = "EndDate", Order = 0)]
        public Timestamp EndDate { get; private set; }
	}
}
