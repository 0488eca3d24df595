// Stands in for the product's metadata service (IMetadataService), which is not in this tree: it serves the metadata
// items that the test or example gives it.
namespace Framework.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Framework.Interfaces.Metadata;
    using Framework.Interfaces.Metadata.Targets;

    /// <summary>
    /// The metadata service operations that Framework.Common calls, answered from <see cref="Items"/>.
    /// </summary>
    public class MetadataService : IMetadataService
    {
        public MetadataService()
        {
            Items = new List<MetadataItemTarget>();
        }

        /// <summary>Gets the metadata held for each target (its id, its type name in TargetIdType, and its values).</summary>
        public List<MetadataItemTarget> Items { get; private set; }

        /// <summary>The metadata held for each of the targets that has any.</summary>
        public MetadataItemTarget[] GetMetadata(MetadataTarget[] metadataTargets)
        {
            return metadataTargets
                .SelectMany(target => Items.Where(item => item.TargetId == target.TargetId && item.TargetIdType == target.TargetType))
                .ToArray();
        }

        public MetadataTarget[] GetMetadataTargets(string targetType, MetadataFilterItem[] metadataFilterItems) { throw new NotSupportedException(); }

        public MetadataTopicTarget[] GetMetadataTopicTargets(MetadataFilterItem[] metadataFilterItems) { throw new NotSupportedException(); }

        public MetadataTopicTarget[] GetMetadataTopicTargetsFromCollection(MetadataFilterItem[] metadataFilterItems, long[] topicIds) { throw new NotSupportedException(); }

        public MetadataItemTarget[] GetMetadataItems(int targetTypeId, IEnumerable<long> targetIds, Dictionary<string, string> filterPairs) { throw new NotSupportedException(); }

        public MetadataItemValue GetMetadataForTargetAndName(MetadataTarget metadataTarget, string metadataName) { throw new NotSupportedException(); }

        public void AddMetadataItem(MetadataItemTarget metadataItem) { throw new NotSupportedException(); }

        public void AddMetadataItems(MetadataItemTarget[] metadataItems) { throw new NotSupportedException(); }

        public MetadataItemValue[] GetAllowableValues(string metadataName) { throw new NotSupportedException(); }

        public MetadataItemTopicInformation[] GetFilteredMetadataItemTopicInformation(Dictionary<string, string> filterPairs) { throw new NotSupportedException(); }

        public MetadataItemTopicInformation[] GetTopicInformation(IEnumerable<long> targetIds) { throw new NotSupportedException(); }

        public MetadataItemTopicInformation[] GetMetadataItemTopicInformation(IEnumerable<long> targetIds, Dictionary<string, string> filterPairs) { throw new NotSupportedException(); }

        public MetadataItemDeviceInformation[] GetDeviceInformation(IEnumerable<long> targetIds) { throw new NotSupportedException(); }

        public MetadataItemDeviceInformation[] GetDeviceNameInformation(IEnumerable<long> targetIds) { throw new NotSupportedException(); }
    }
}
