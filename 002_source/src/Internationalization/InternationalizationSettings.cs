/*
 * A data contract that bundles language settings and regional settings into one object. Neither
 * member has an initializer, so either may be null.
 */
using System.Runtime.Serialization;

namespace Framework.Interfaces.Internationalization
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Internationalization", Name = "InternationalizationSettings")]
	public class InternationalizationSettings
	{
		[DataMember(Name = "LanguageSettings", Order = 0)]
		public LanguageSettings LanguageSettings { get; set; }

		[DataMember(Name = "RegionalSettings", Order = 0)]
		public RegionalSettings RegionalSettings { get; set; }
	}
}
