using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Framework.Interfaces.Metadata;
using Framework.Interfaces.Metadata.Targets;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Builds topic information from the metadata stored for a topic.
    /// </summary>
    public static class TopicInformationFactory
    {
        private const string LOCATION = "TopicInformationFactory";

        /// <summary>
        /// Gets the information for the specified topic.
        /// </summary>
        /// <param name="topicId">Identifier of the topic.</param>
        /// <returns>Topic information, with no values if the topic has no metadata.</returns>
        public static TopicInformation GetTopicInformation(long topicId)
        {
            // Null when the service returns no metadata target for the topic.
            var metadata = GetTopicMetadata(topicId);
            IEnumerable<MetadataItemValue> values;
            // An empty collection replaces null, so TopicInformation always receives a values
            // sequence.
            if (metadata != null)
                values = metadata.Values;
            else
                values = new Collection<MetadataItemValue>();
            return new TopicInformation(topicId, values);
        }

        private static MetadataItemTarget GetTopicMetadata(long topicId)
        {
            var target = new MetadataTarget { TargetId = topicId, TargetType = TargetType.Topic };
            using (var factory = new ServiceFactory(LOCATION))
            {
                // Only one target is requested, so only the first result matters. The service call
                // completes before the factory is disposed.
                return factory.ResolveService<IMetadataService>().GetMetadata(new[] { target }).FirstOrDefault();
            }
        }
    }
}
