/*
 * A data contract describing a currency by its code and symbol. A flag says whether the code is
 * displayed next to monetary values. Region uses this type for its default currency.
 */
using System.Runtime.Serialization;

namespace Framework.Interfaces.Internationalization
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Internationalization", Name = "Currency")]
	public class Currency
	{
		[DataMember(Name = "CurrencyCode", Order = 0)]
		public string CurrencyCode { get; set; }

		[DataMember(Name = "CurrencySymbol", Order = 0)]
		public string CurrencySymbol { get; set; }

		[DataMember(Name = "DisplayCurrencyCodeWithMonetaryValue", Order = 0)]
		public bool DisplayCurrencyCodeWithMonetaryValue { get; set; }
	}
}
