using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Metadata
{
    /// <summary>
    /// Represents data describing a single topic.
    /// </summary>
    [DataContract(Namespace = "http://services.example/power/services/2012/01/Metadata", Name = "MetadataItemTopicInfo", IsReference = true)]
    public class MetadataItemTopicInformation
    {
        /// <summary>
        /// Gets or sets the Topic Id.
        /// </summary>
        [DataMember(Name = "TopicTargetId")]
        public long TopicTargetId { get; set; }

        /// <summary>
        /// Gets or sets the GroupName Values.
        /// </summary>
        [DataMember(Name = "GroupNameValues")]
        public IEnumerable<string> GroupNameValues { get; set; }

        /// <summary>
        /// Gets or sets the Utility Values.
        /// </summary>
        [DataMember(Name = "UtilityValues")]
        public IEnumerable<string> UtilityValues { get; set; }

        /// <summary>
        /// Gets or sets the AccumulationType Values.
        /// </summary>
        [DataMember(Name = "AccumulationTypeValues")]
        public IEnumerable<string> AccumulationTypeValues { get; set; }

        /// <summary>
        /// Gets or sets the TimeAggregation Values.
        /// </summary>
        [DataMember(Name = "TimeAggregationValues")]
        public IEnumerable<string> TimeAggregationValues { get; set; }

        /// <summary>
        /// Gets or sets the Application Values.
        /// </summary>
        [DataMember(Name = "ApplicationValues")]
        public IEnumerable<string> ApplicationValues { get; set; }

        /// <summary>
        /// Gets or sets the Occurrence Values.
        /// </summary>
        [DataMember(Name = "OccurrenceValues")]
        public IEnumerable<string> OccurrenceValues { get; set; }

        /// <summary>
        /// Gets or sets the MeasuredPropertyValues.
        /// </summary>
        [DataMember(Name = "MeasuredPropertyValues")]
        public IEnumerable<string> MeasuredPropertyValues { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public MetadataItemTopicInformation()
        {
        }

        /// <remarks>
        /// Use this constructor when not using measurement values.
        /// </remarks>
        public MetadataItemTopicInformation(long topicTargetId, IEnumerable<string> groupNameValues, IEnumerable<string> utilityValues,
            IEnumerable<string> accumulationTypeValues, IEnumerable<string> timeAggregationValues, IEnumerable<string> applicationValues,
            IEnumerable<string> occurrenceValues)
        {
            // This constructor leaves MeasuredPropertyValues null, so readers must allow for a
            // missing measured property list. Each sequence is stored by reference, not copied. A
            // lazy query passed in is therefore enumerated again every time it is read or
            // serialized, and later changes to a passed list show through.
            TopicTargetId = topicTargetId;
            GroupNameValues = groupNameValues;
            UtilityValues = utilityValues;
            AccumulationTypeValues = accumulationTypeValues;
            TimeAggregationValues = timeAggregationValues;
            ApplicationValues = applicationValues;
            OccurrenceValues = occurrenceValues;
        }

        /// <remarks>
        /// Use this constructor when using measurement values.
        /// </remarks>
        public MetadataItemTopicInformation(long topicTargetId, IEnumerable<string> groupNameValues, IEnumerable<string> utilityValues,
            IEnumerable<string> accumulationTypeValues, IEnumerable<string> timeAggregationValues, IEnumerable<string> applicationValues,
            IEnumerable<string> occurrenceValues, IEnumerable<string> measuredPropertyValues)
        {
            // Same as the seven-argument constructor plus MeasuredPropertyValues. Null arguments
            // are stored as null rather than replaced with empty sequences, so serialization and
            // readers see null, not an empty list.
            TopicTargetId = topicTargetId;
            GroupNameValues = groupNameValues;
            UtilityValues = utilityValues;
            AccumulationTypeValues = accumulationTypeValues;
            TimeAggregationValues = timeAggregationValues;
            ApplicationValues = applicationValues;
            OccurrenceValues = occurrenceValues;
            MeasuredPropertyValues = measuredPropertyValues;
        }
    }
}
