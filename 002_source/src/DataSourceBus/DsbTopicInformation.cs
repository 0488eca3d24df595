using System.Collections.Generic;
using System.Runtime.Serialization;
using Framework.Interfaces.CommonDataStructures;

namespace Framework.Interfaces.DataSourceBus
{
	/// <summary>
	/// This class is used to communicate topic information back to a calling client.
	/// </summary>
	[DataContract(Namespace = "http://application-modules.com/power/services/2012/01/DataSourceBus", Name = "DsbTopic")]
	public class DsbTopicInformation
	{
		/// <summary>
		/// Instantiates an <see cref="DsbTopicInformation"/> object.
		/// </summary>
		public DsbTopicInformation()
		{
		}

		/// <summary>
		/// Instantiates an <see cref="DsbTopicInformation"/> object.
		/// </summary>
		public DsbTopicInformation(long topicId, string name, string systemName, long unitId, string unitName, string unitSymbol, Dictionary<string, DataSeriesControlTopicMetadata> topicMetadata, string groupKey, string groupName)
		{
			// The contract name is DsbTopic rather than the class name. Unlike the other types
			// here, this class carries no Serializable attribute.
			TopicId = topicId;
			Name = name;
			SystemName = systemName;
			UnitId = unitId;
			UnitName = unitName;
			UnitSymbol = unitSymbol;
			// TopicMetadata has a private setter, so after the parameterless constructor it stays
			// null unless the serializer fills it. The dictionary is stored by reference, not
			// copied.
			TopicMetadata = topicMetadata;
			GroupKey = groupKey;
			GroupName = groupName;
		}

		/// <summary>
		/// The topic id
		/// </summary>
		[DataMember(Name = "TopicId")]
		public long TopicId { get; set; }

		/// <summary>
		/// The name of the topic
		/// </summary>
		[DataMember(Name = "Name")]
		public string Name { get; set; }

		/// <summary>
		/// The system name of the topic
		/// </summary>
		[DataMember(Name = "SystemName")]
		public string SystemName { get; set; }

		/// <summary>
		/// The unit id
		/// </summary>
		[DataMember(Name = "UnitId")]
		public long UnitId { get; set; }

		/// <summary>
		/// The unit name
		/// </summary>
		[DataMember(Name = "UnitName")]
		public string UnitName { get; set; }

		/// <summary>
		/// The unit symbol
		/// </summary>
		[DataMember(Name = "UnitSymbol")]
		public string UnitSymbol { get; set; }

		/// <summary>
		/// Topic Metadata
		/// </summary>
        [DataMember(Name = "TopicMetadata")]
        public Dictionary<string, DataSeriesControlTopicMetadata> TopicMetadata { get; private set; }

		/// <summary>
		/// Group Key
		/// </summary>
		[DataMember(Name = "GroupKey")]
		public string GroupKey { get; set; }

		/// <summary>
		/// Group Name
		/// </summary>
		[DataMember(Name = "GroupName")]
		public string GroupName { get; set; }
	}
}
