/*
 * A data contract holding a chosen display language specifier and a name display format specifier,
 * both as unvalidated strings.
 */
using System.Runtime.Serialization;

namespace Framework.Interfaces.Internationalization
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Internationalization", Name = "LanguageSettings")]
	public class LanguageSettings
	{
		[DataMember(Name = "DisplayLanguageSpecifier", Order = 0)]
		public string DisplayLanguageSpecifier { get; set; }

		[DataMember(Name = "NameDisplayFormatSpecifier", Order = 0)]
		public string NameDisplayFormatSpecifier { get; set; }
	}
}
