/*
 * A data contract that pairs one resource key with its localized string value.
 */
using System.Runtime.Serialization;

namespace Framework.Interfaces.Internationalization
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Internationalization", Name = "LocalizedValueForResourceKey")]
	public class LocalizedValueForResourceKey
	{
		[DataMember(Name = "ResourceKey", Order = 0)]
		public string ResourceKey { get; set; }

		[DataMember(Name = "Value", Order = 0)]
		public string Value { get; set; }
	}
}
