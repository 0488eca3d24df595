namespace Framework.Interfaces.DataSourceDrivers
{
	using System;
	using System.Runtime.Serialization;

	/// <summary>
	/// A serializable unit of data containing device information.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://schemas.example/power/services/2012/01/DataSourceDrivers", Name = "DsdDevice")]
	public class DsdDevice
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DsdDevice"/> class.
		/// </summary>
		/// <param name="dataSourceId">The data source identifier.</param>
		/// <param name="deviceId">The device identifier.</param>
		/// <param name="dataSourceDeviceRepresentation">The data source device representation.</param>
		/// <param name="dataSourceDeviceDescription">The data source device description.</param>
		/// <param name="active">if set to <c>true</c> [active].</param>
		/// <param name="timeZoneId">The time zone identifier.</param>
		public DsdDevice(
						int dataSourceId,
						long deviceId,
						string dataSourceDeviceRepresentation,
						string dataSourceDeviceDescription,
						bool active,
						string timeZoneId)
			: this(deviceId, dataSourceDeviceRepresentation, dataSourceDeviceDescription, active, timeZoneId)
		{
			// The chained constructor runs first and sets the other five members. Only then is
			// DataSourceId set.
			DataSourceId = dataSourceId;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DsdDevice"/> class.
		/// </summary>
		/// <param name="deviceId">The device identifier.</param>
		/// <param name="dataSourceDeviceRepresentation">The data source device representation.</param>
		/// <param name="dataSourceDeviceDescription">The data source device description.</param>
		/// <param name="active">if set to <c>true</c> [active].</param>
		/// <param name="timeZoneId">The time zone ID</param>
		public DsdDevice(long deviceId, string dataSourceDeviceRepresentation, string dataSourceDeviceDescription, bool active, string timeZoneId)
		{
			// When this constructor is called directly, DataSourceId is left at its default of 0.
			DeviceId = deviceId;
			DataSourceDeviceRepresentation = dataSourceDeviceRepresentation;
			DataSourceDeviceDescription = dataSourceDeviceDescription;
			Active = active;
			TimeZoneId = timeZoneId;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DsdDevice"/> class.
		/// </summary>
		/// <param name="other">Instantiates this instance of <see cref="DsdDevice"/> with the other instance.</param>
		public DsdDevice(DsdDevice other)
		{
			// A null source throws here rather than leaving a half-filled copy.
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			// All six members are copied, including TimeZoneId, which Equals ignores. The strings
			// are immutable, so the copy shares no state that can change under it.
			DataSourceId = other.DataSourceId;
			DeviceId = other.DeviceId;
			DataSourceDeviceRepresentation = other.DataSourceDeviceRepresentation;
			DataSourceDeviceDescription = other.DataSourceDeviceDescription;
			TimeZoneId = other.TimeZoneId;
			Active = other.Active;
		}

		/// <summary>
		/// Gets or sets the unique data provider id for this device.
		/// </summary>
		/// <value>The device id.</value>
		[DataMember(Name="DeviceId", Order = 0)]
		public long DeviceId { get; private set; }

		/// <summary>
		/// Gets or sets the source where this device's data comes from.
		/// </summary>
		/// <value>The data source id.</value>
		[DataMember(Name="DataSourceId", Order = 0)]
		public int DataSourceId { get; set; }

		/// <summary>
		/// Gets or sets the representation of this device from the data source.  Can contain device ids, names etc.
		/// </summary>
		/// <value>The data source device representation.</value>
		[DataMember(Name="DataSourceDeviceRepresentation", Order = 0)]
		public string DataSourceDeviceRepresentation { get; private set; }

		/// <summary>
		/// Gets or sets the description of the data.
		/// </summary>
		/// <value>The data source device description.</value>
		[DataMember(Name="DataSourceDeviceDescription", Order = 0)]
		public string DataSourceDeviceDescription { get; private set; }

		/// <summary>
		/// Gets or sets the timezone ID.
		/// </summary>
		/// <value>
		/// The timezone ID.
		/// </value>
		[DataMember(Name="TimeZoneId", Order = 0)]
		public string TimeZoneId { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is active.
		/// </summary>
		/// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
		[DataMember(Name="Active", Order = 0)]
		public bool Active { get; private set; }

		/// <summary>
		/// Determines whether the specified <see cref="Object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="Object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj == null) { return false; }
			if (ReferenceEquals(this, obj)) { return true; }
			// The exact type is compared, not "is", so an instance of a subclass never equals a
			// DsdDevice. This keeps Equals symmetric.
			if (obj.GetType() != typeof(DsdDevice)) { return false; }
			return Equals((DsdDevice)obj);
		}

		/// <summary>
		/// Determines whether the specified <see cref="DsdDevice" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="DsdDevice" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="DsdDevice" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(DsdDevice other)
		{
			if (other == null) { return false; }
			if (ReferenceEquals(this, other)) { return true; }
			// TimeZoneId is left out, so two devices that differ only in time zone compare equal.
			// The static object.Equals treats two null strings as equal.
			return other.DeviceId == DeviceId
				   && other.DataSourceId == DataSourceId
				   && Equals(other.DataSourceDeviceRepresentation, DataSourceDeviceRepresentation)
				   && Equals(other.DataSourceDeviceDescription, DataSourceDeviceDescription)
				   && other.Active.Equals(Active);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
		/// </returns>
		public override int GetHashCode()
		{
				// This must combine the same members that Equals compares. DataSourceId and
				// TimeZoneId have public setters. Changing DataSourceId while the device sits in a
				// hashed collection strands the entry. Each step multiplies by 397 and XORs in the
				// next member, wrapping on overflow in the default unchecked context. For example,
				// DeviceId 1 and DataSourceId 2 give 1*397 ^ 2 = 399 at the first step. Null
				// strings contribute 0.
				return (((DeviceId.GetHashCode()*397 ^ DataSourceId)*397 ^ (DataSourceDeviceRepresentation != null ? DataSourceDeviceRepresentation.GetHashCode() : 0))*397 ^ (DataSourceDeviceDescription != null ? DataSourceDeviceDescription.GetHashCode() : 0))*397 ^ Active.GetHashCode();
		}
	}
}
