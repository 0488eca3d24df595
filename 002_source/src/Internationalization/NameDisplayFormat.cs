/*
 * A data contract pairing a numeric id with a name display format specifier string.
 */
using System.Runtime.Serialization;

namespace Framework.Interfaces.Internationalization
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Internationalization", Name = "NameDisplayFormat")]
	public class NameDisplayFormat
	{
		[DataMember(Name = "Id", Order = 0)]
		public int Id { get; set; }

		[DataMember(Name = "NameDisplayFormatSpecifier", Order = 0)]
		public string NameDisplayFormatSpecifier { get; set; }
	}
}
