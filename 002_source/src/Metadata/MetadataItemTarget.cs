using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Metadata
{
    /// <summary>
    /// Used to upload a <see cref="MetadataItemTarget" /> with attached values.
    /// </summary>
    [DataContract(Namespace = "http://services.example/power/services/2012/01/Metadata", Name = "MetadataItemTarget", IsReference = true)]
    [KnownType(typeof(MetadataItemValue))]
    [KnownType(typeof(Collection<MetadataItemValue>))]
    public class MetadataItemTarget
    {
        /// <summary>
        /// Gets or sets MetadataItemId.
        /// </summary>
        [DataMember(Name = "MetadataItemId", Order = 0)]
        public long MetadataItemId { get; set; }

        /// <summary>
        /// Gets or sets the TargetIdType indicating which scheme is used by <see cref="TargetId"/>.
        /// </summary>
        [DataMember(Name = "TargetIdType", Order = 0)]
        public string TargetIdType { get; set; }

        /// <summary>
        /// Gets or sets the TargetId.
        /// </summary>
        [DataMember(Name = "TargetId", Order = 0)]
        public long TargetId { get; set; }

        /// <summary>
        /// Gets or sets the associated values.
        /// </summary>
        [DataMember(Name = "Values", Order = 0)]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public Collection<MetadataItemValue> Values { get; set; }
    }
}
