/*
 * A data contract holding a resource set's name and a collection of its localized key/value pairs.
 * The collection has a public setter and no initializer, so it stays null until assigned or
 * deserialized.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Internationalization
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Internationalization", Name = "LocalizedValuesForResourceSet")]
	public class LocalizedValuesForResourceSet
	{
		[DataMember(Name = "ResourceSetName", Order = 0)]
		public string ResourceSetName { get; set; }

		[DataMember(Name = "LocalizedValues", Order = 0)]
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public Collection<LocalizedValueForResourceKey> LocalizedValues { get; set; }
	}
}
