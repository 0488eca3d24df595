/*
 * A data contract of regional display settings: a region specifier, a preferred currency code and
 * symbol, and the same show-code-with-monetary-value flag that Currency carries. Here these values
 * are held as separate fields rather than as a nested Currency.
 */
using System.Runtime.Serialization;

namespace Framework.Interfaces.Internationalization
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Internationalization", Name = "RegionalSettings")]
	public class RegionalSettings
	{
		[DataMember(Name = "DisplayRegionSpecifier", Order = 0)]
		public string DisplayRegionSpecifier { get; set; }

		[DataMember(Name = "PreferredCurrencyCode", Order = 0)]
		public string PreferredCurrencyCode { get; set; }

		[DataMember(Name = "PreferredCurrencySymbol", Order = 0)]
		public string PreferredCurrencySymbol { get; set; }

		[DataMember(Name = "DisplayCurrencyCodeWithMonetaryValue", Order = 0)]
		public bool DisplayCurrencyCodeWithMonetaryValue { get; set; }
	}
}
