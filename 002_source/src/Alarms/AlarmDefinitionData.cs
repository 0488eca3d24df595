/*
 * Bundles a response describing alarm definitions: the source names and category definitions, plus
 * an error flag and response text. These are serialized under a versioned data contract name and
 * namespace.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Alarms
{
    [DataContract(Name = "AlarmDefinitionData", Namespace="AlarmDefinitionData.V1")]
    public class AlarmDefinitionData
    {
        private Collection<string> _sources;
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [DataMember]
        public Collection<string> Sources
        {
            // The list is created on first read, so a null field left by deserialization or by the
            // setter reads back as empty.
            get { return _sources ?? (_sources = new Collection<string>()); }
            set { _sources = value; }
        }

        /// <summary>
        /// Category Definitions
        /// </summary>
        private Collection<AlarmCategoryDefinition> _categories;
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        [DataMember]
        public Collection<AlarmCategoryDefinition> Categories
        {
            // Same lazy creation as Sources.
            get { return _categories ?? (_categories = new Collection<AlarmCategoryDefinition>()); }
            set { _categories = value; }
        }

        [DataMember]
        public bool IsError { get; set; }

        [DataMember]
        public string ResponseText { get; set; }
    }
}
