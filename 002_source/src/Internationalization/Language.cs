/*
 * A data contract describing one language. It carries a specifier string, a display name, a
 * description and a default name display format specifier, all as plain strings with no
 * validation.
 */
using System.Runtime.Serialization;

namespace Framework.Interfaces.Internationalization
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Internationalization", Name = "Language")]
	public class Language
	{
		[DataMember(Name = "LanguageSpecifier", Order = 0)]
		public string LanguageSpecifier { get; set; }

		[DataMember(Name = "LanguageDisplayName", Order = 0)]
		public string LanguageDisplayName { get; set; }

		[DataMember(Name = "DefaultNameDisplayFormatSpecifier", Order = 0)]
		public string DefaultNameDisplayFormatSpecifier { get; set; }

		[DataMember(Name = "Description", Order = 0)]
		public string Description { get; set; }
	}
}
