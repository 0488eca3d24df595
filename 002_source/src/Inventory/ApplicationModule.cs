/*
 * A serializable data contract naming an application module, with its ModuleAddress and a version
 * kept as free text.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Inventory
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Inventory", Name = "ApplicationModule")]
	[Serializable]
	public class ApplicationModule
	{
		[DataMember(Name = "Address", Order = 0)]
		public ModuleAddress Address { get; set; }

		[DataMember(Name = "ModuleName", Order = 0)]
		public string ModuleName { get; set; }

		[DataMember(Name = "Version", Order = 0)]
		public string Version { get; set; }
	}
}
