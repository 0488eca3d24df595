/*
 * A serializable value-type address of a module: an integer Id, optionally qualified by a system
 * Guid. An empty SystemId marks the address as local. Equality, hashing and the == and !=
 * operators all compare both fields.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Inventory
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Inventory", Name = "ModuleAddress")]
	[Serializable]
	public struct ModuleAddress
	{
		[DataMember(Name = "Id", Order = 0)]
		public int Id { get; set; }

		[DataMember(Name = "SystemId", Order = 0)]
		public Guid SystemId { get; set; }

		#region Constructors

		public ModuleAddress(int id)
			: this(id, Guid.Empty) {}

		/// <summary>
		/// The call to this() zero-initializes the struct before the property setters run, which a
		/// struct constructor requires before it can use this.
		/// </summary>
		public ModuleAddress(int id, Guid systemId) : this()
		{
			Id = id;
			SystemId = systemId;
		}

		#endregion

		public string GetAddress()
		{
			// The format is SystemId, then a colon, then Id, so an Id of 7 gives text ending in
			// ":7".
			return string.Join(":", new[] { SystemId.ToString(), Id.ToString() });
		}

		public bool IsLocal
		{
			get
			{
				if(this.SystemId == Guid.Empty)
				{
					return true;
				}
				return false;
			}
		}

		#region Equality, Hashcode, ToString

		public override int GetHashCode()
		{
			// The hash combines both fields with XOR, so addresses that are equal under == always
			// produce the same hash.
			return Id.GetHashCode() ^ SystemId.GetHashCode();
		}

		public override bool Equals(Object obj)
		{
			return obj is ModuleAddress && this == (ModuleAddress)obj;
		}


		public override string ToString()
		{
			// Only Id is shown here, so two addresses that differ only by SystemId print the same
			// text.
			return Id.ToString();
		}


		public static bool operator ==(ModuleAddress moduleAddress1, ModuleAddress moduleAddress2)
		{
			return moduleAddress1.Id == moduleAddress2.Id
			       && moduleAddress1.SystemId == moduleAddress2.SystemId;
		}

		public static bool operator !=(ModuleAddress moduleAddress1, ModuleAddress moduleAddress2)
		{
			return !(moduleAddress1 == moduleAddress2);
		}

		#endregion
	}
}
