/*
 * Carries one alarm category as a data contract: an integer id, a name and a list of attributes.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Alarms
{
    [DataContract]
    public class AlarmCategoryDefinition
    {
        [DataMember]
        public int CategoryId { get; set; }
        [DataMember]
        public string Name { get; set; }
        private Collection<AlarmCategoryAttribute> _attributes;

        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification="Serializer requires writable properties.")]
        [DataMember]
        public Collection<AlarmCategoryAttribute> Attributes
        {
            // The getter creates an empty list on first read, so a null field left by
            // deserialization or by the setter reads back as empty.
            get { return _attributes ?? (_attributes = new Collection<AlarmCategoryAttribute>()); }
            set { _attributes = value; }
        }
    }
}
