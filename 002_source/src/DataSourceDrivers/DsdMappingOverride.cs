namespace Framework.Interfaces.DataSourceDrivers
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// Value struct representing a mapping override for a specific device from a data source.
	/// </summary>
	/// <remarks>The combination of standardTopicId and dataSourceTopicRepresentation must be unique.</remarks>
	[Serializable]
	[DataContract(Namespace = "http://schemas.example/power/services/2012/01/DataSourceDrivers", Name = "DsdMappingOverride")]
	public class DsdMappingOverride
	{
		/// <summary>
		/// Instantiates a new instance of the <see cref="DsdMappingOverride"/> class.
		/// </summary>
		/// <param name="mappingOverrideId">The mapping override identifier.</param>
		/// <param name="dataSourceId">The data source identifier.</param>
		/// <param name="standardDeviceId">The standard device identifier.</param>
		/// <param name="standardTopicId">The standard topic identifier.</param>
		/// <param name="dataSourceDeviceRepresentation">The data source device representation.</param>
		/// <param name="dataSourceTopicRepresentation">The data source topic representation.</param>
		public DsdMappingOverride(long mappingOverrideId, int dataSourceId, long standardDeviceId, long standardTopicId, string dataSourceDeviceRepresentation, string dataSourceTopicRepresentation)
		{
			// The constructor takes two longs in a row (standardDeviceId, standardTopicId) and two
			// strings in a row (device then topic representation). The compiler cannot catch a
			// swapped pair at a call site.
			MappingOverrideId = mappingOverrideId;
			StandardDeviceId = standardDeviceId;
			StandardTopicId = standardTopicId;
			DataSourceTopicRepresentation = dataSourceTopicRepresentation;
			DataSourceDeviceRepresentation = dataSourceDeviceRepresentation;
			DataSourceId = dataSourceId;
		}

		/// <summary>
		/// Gets the unique identifier of the mapping override record.
		/// </summary>
		/// <value>The mapping override identifier.</value>
		[DataMember(Name="MappingOverrideId", Order = 0)]
		public long MappingOverrideId { get; set; }

		/// <summary>
		/// Gets the unique identifier of the source that produced the device data.
		/// </summary>
		/// <value>The data source identifier.</value>
		[DataMember(Name="DataSourceId", Order = 0)]
		public int DataSourceId { get; set; }

		/// <summary>
		/// Gets the unique identifier of the standard topic that is the target of the mapping.
		/// </summary>
		/// <value>The standard topic identifier.</value>
		[DataMember(Name="StandardTopicId", Order = 0)]
		public long StandardTopicId { get; private set; }

		/// <summary>
		/// Gets a unique topic key from the specified data source to find the standard topic.
		/// </summary>
		/// <value>The data source representation.</value>
		[DataMember(Name="DataSourceTopicRepresentation", Order = 0)]
		public string DataSourceTopicRepresentation { get; private set; }

		/// <summary>
		/// Gets the unique identifier of the standard device that the mapping overrides apply to.
		/// </summary>
		/// <value>The standard device identifier.</value>
		[DataMember(Name="StandardDeviceId", Order = 0)]
		public long StandardDeviceId { get; set; }

		/// <summary>
		/// Gets a unique key from the specified data source to find the standard device id that an override applies to.
		/// </summary>
		/// <value>The data source device representation.</value>
		[DataMember(Name="DataSourceDeviceRepresentation", Order = 0)]
		public string DataSourceDeviceRepresentation { get; private set; }

		/// <summary>
		/// Determines whether the specified <see cref="Object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			// A null argument is never equal, matching the typed overload.
			if (obj == null)
			{
				return false;
			}

			// Comparing an instance with itself short-circuits before any member is read.
			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			// The exact-type check means a subclass instance never equals a DsdMappingOverride,
			// keeping the comparison symmetric.
			if (obj.GetType() != typeof(DsdMappingOverride))
			{
				return false;
			}

			// The typed overload holds the member comparison, so both paths agree.
			return Equals((DsdMappingOverride)obj);
		}

		/// <summary>
		/// Determines whether the specified <see cref="DsdMappingOverride" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="DsdMappingOverride" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="DsdMappingOverride" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(DsdMappingOverride other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// MappingOverrideId is part of equality. Two records that map the same device and
			// topic but carry different ids are therefore unequal. The uniqueness rule in the
			// class remarks is not enforced here.
			return other.MappingOverrideId == MappingOverrideId
				   && other.DataSourceId == DataSourceId
				   && other.StandardTopicId == StandardTopicId
				   && Equals(other.DataSourceTopicRepresentation, DataSourceTopicRepresentation)
				   && other.StandardDeviceId == StandardDeviceId
				   && Equals(other.DataSourceDeviceRepresentation, DataSourceDeviceRepresentation);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
		/// </returns>
		public override int GetHashCode()
		{
				// The combination covers exactly the members compared in Equals and must be kept
				// in step with it. MappingOverrideId, DataSourceId and StandardDeviceId have
				// public setters. Changing them after the object is placed in a hashed collection
				// makes it unreachable there. A long's hash folds its high and low 32 bits
				// together with XOR.
				return ((((MappingOverrideId.GetHashCode()*397 ^ DataSourceId)*397 ^ StandardTopicId.GetHashCode())*397 ^ (DataSourceTopicRepresentation != null ? DataSourceTopicRepresentation.GetHashCode() : 0))*397 ^ StandardDeviceId.GetHashCode())*397 ^ (DataSourceDeviceRepresentation != null ? DataSourceDeviceRepresentation.GetHashCode() : 0);
		}
	}
}
