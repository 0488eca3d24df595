using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.DataSourceDrivers
{
	/// <summary>
	/// Represents a TOPIC.
	/// </summary>
	[DataContract(Namespace = "http://application-modules.com/power/services/2012/01/DataSourceDrivers")]
	[Serializable]
    public class DsdTopic
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="standardTopicId">The standard topic id.</param>
		/// <param name="dataSourceId">The data source id.</param>
		/// <param name="dataSourceTopicRepresentation">The data source topic representation.</param>
		/// <param name="dataSourceTopicDescription">The data source topic description.</param>
		/// <param name="standardUnitId">The standard unit id.</param>
		/// <param name="dataSourceUnitId">The data source unit id.</param>
		/// <param name="active">A value indicating if this topic is active in the data source.</param>
        public DsdTopic(long standardTopicId, int dataSourceId, string dataSourceTopicRepresentation, string dataSourceTopicDescription, int standardUnitId, int dataSourceUnitId, bool active)
		{
			// Every argument is stored as given, and the strings are not checked for null.
			StandardTopicId = standardTopicId;
			DataSourceTopicRepresentation = dataSourceTopicRepresentation;
			DataSourceTopicDescription = dataSourceTopicDescription;
			DataSourceId = dataSourceId;
            StandardUnitId = standardUnitId;
            DataSourceUnitId = dataSourceUnitId;
			Active = active;
		}

		/// <summary>
		/// Data source id
		/// </summary>
		[DataMember(Name = "DataSourceId", Order = 0)]
		public int DataSourceId { get; set; }

		/// <summary>
		/// Standard topic id
		/// </summary>
		[DataMember(Name = "StandardTopicId", Order = 0)]
		public long StandardTopicId { get; private set; }

        /// <summary>
        /// Data source topic representation.
        /// </summary>
        [DataMember(Name = "DataSourceTopicRepresentation", Order = 0)]
        public string DataSourceTopicRepresentation { get; private set; }

        /// <summary>
        /// Data source topic description.
        /// </summary>
        [DataMember(Name = "DataSourceTopicDescription", Order = 0)]
        public string DataSourceTopicDescription { get; private set; }

		/// <summary>
		/// Standard unit id
		/// </summary>
		[DataMember(Name = "StandardUnitId", Order = 0)]
		public int StandardUnitId { get; set; }

		/// <summary>
		/// Data source unit id
		/// </summary>
		[DataMember(Name = "DataSourceUnitId", Order = 0)]
		public int DataSourceUnitId { get; set; }

		/// <summary>
		/// Active state
		/// </summary>
		[DataMember(Name = "Active", Order = 0)]
        public bool Active { get; private set; }

		/// <summary>
		/// Determines whether the specified <see cref="DsdTopic" /> is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="DsdTopic" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="DsdTopic" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(DsdTopic other)
		{
			// DsdTopic does not overload ==, so this is a reference test against null.
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Strings are compared with the static object.Equals, so two nulls count as equal and
			// a single null as unequal.
			return other.DataSourceId == DataSourceId
				&& other.StandardTopicId == StandardTopicId
				&& Equals(other.DataSourceTopicRepresentation, DataSourceTopicRepresentation)
				&& Equals(other.DataSourceTopicDescription, DataSourceTopicDescription)
                && other.StandardUnitId == StandardUnitId
				&& other.Active.Equals(Active);
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// The exact type check means an instance of a derived type never equals a DsdTopic
			// through this method.
			if (obj.GetType() != typeof(DsdTopic))
				return false;

			return Equals((DsdTopic)obj);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
		/// </returns>
		public override int GetHashCode()
		{
			// unchecked lets the multiplications wrap on overflow instead of throwing in a checked
			// build.
			unchecked
			{
				// DataSourceId and StandardUnitId have public setters. Changing either while the
				// topic sits in a hashed collection changes its hash.
				var result = DataSourceId;
				// Each step multiplies by 397 and folds in the next member with XOR, so member
				// order affects the result.
				result = (result * 397) ^ StandardTopicId.GetHashCode();
				// A null string contributes 0, matching Equals treating two nulls as equal.
				result = (result * 397) ^ (DataSourceTopicRepresentation != null ? DataSourceTopicRepresentation.GetHashCode() : 0);
				result = (result * 397) ^ (DataSourceTopicDescription != null ? DataSourceTopicDescription.GetHashCode() : 0);
                result = (result * 397) ^ StandardUnitId;
				result = (result * 397) ^ Active.GetHashCode();

				return result;
			}
		}
	}
}
