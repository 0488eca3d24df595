namespace Framework.Interfaces.DataSourceDrivers
{
	using System;
	using System.Collections.ObjectModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using System.Runtime.Serialization;

	/// <summary>
	/// A request for a specific set of data that produces an iterator over multiple data elements of
	/// the same type: Scalar device data, historical or real-time.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://schemas.example/power/services/2012/01/DataSourceDrivers", Name = "DsdDataRequest")]
	public class DsdDataRequest
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DsdDataRequest"/> class.
		/// </summary>
		/// <param name="dataSourceId">The source of the device data being requested.</param>
		public DsdDataRequest(int dataSourceId)
		{
			DataSourceId = dataSourceId;
			// The collection starts empty, and a constructed request never has it null. Equals and
			// GetHashCode both dereference it.
			QueryItems = new Collection<DsdQueryItem>();
		}

		/// <summary>
		/// Gets the collection of query item.
		/// </summary>
		[DataMember(Name="QueryItems", Order = 0)]
		public Collection<DsdQueryItem> QueryItems { get; private set; }

		/// <summary>
		/// Gets the source that produced the device data.
		/// </summary>
		/// <value>The data source id.</value>
		[DataMember(Name="DataSourceId", Order = 0)]
		public int DataSourceId { get; private set; }

		/// <summary>
		/// Determines whether the specified <see cref="Object" /> is equal to the current <see cref="Object" />.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj == null) { return false; }
			var tmp = obj as DsdDataRequest;
			if (tmp == null) { return false; }
			return Equals(tmp);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>
		/// true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
		/// </returns>
		public bool Equals(DsdDataRequest other)
		{
			// The overloaded != only makes reference tests here, so it does not loop back into
			// Equals. SequenceEqual compares items pairwise in order, using item equality as
			// DsdQueryItem defines it. The same items in another order make the requests unequal.
			return other != null
				   && DataSourceId == other.DataSourceId
				   && QueryItems.SequenceEqual(other.QueryItems);
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			unchecked
			{
				// The hash is built from the id and the item count only, which equal requests
				// always share. Example: id 2 with 3 items gives 794 ^ 3 = 793. Adding or removing
				// items changes the hash, so a request held in a hashed collection must not change
				// its items.
				return (DataSourceId * 397) ^ QueryItems.Count;
			}
		}

		/// <summary>
		/// Operator overload for equality.
		/// </summary>
		/// <param name="leftHandSide">The left hand side of the equality.</param>
		/// <param name="rightHandSide">The right hand side of the equality.</param>
		/// <returns>True if equal, false otherwise.</returns>
		public static bool operator ==(DsdDataRequest leftHandSide, DsdDataRequest rightHandSide)
		{
			if (ReferenceEquals(leftHandSide, rightHandSide))
			{
				return true;
			}

			// ReferenceEquals keeps these null tests from recursing into this operator.
			if (ReferenceEquals(leftHandSide, null) || ReferenceEquals(rightHandSide, null))
			{
				return false;
			}

			return leftHandSide.Equals(rightHandSide);
		}

		/// <summary>
		/// Operator overload for equality.
		/// </summary>
		/// <param name="leftHandSide">The left hand side of the equality.</param>
		/// <param name="rightHandSide">The right hand side of the equality.</param>
		/// <returns>True if not equal, false otherwise.</returns>
		public static bool operator !=(DsdDataRequest leftHandSide, DsdDataRequest rightHandSide)
		{
			return !(leftHandSide == rightHandSide);
		}
	}
}
