/*
 * A data contract describing a region by its specifier and display name, with a nested Currency
 * that serves as the region's default.
 */
using System.Runtime.Serialization;

namespace Framework.Interfaces.Internationalization
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Internationalization", Name = "Region")]
	public class Region
	{
		[DataMember(Name = "RegionSpecifier", Order = 0)]
		public string RegionSpecifier { get; set; }

		[DataMember(Name = "RegionDisplayName", Order = 0)]
		public string RegionDisplayName { get; set; }

		[DataMember(Name = "DefaultCurrency", Order = 0)]
		public Currency DefaultCurrency { get; set; }

	}
}
