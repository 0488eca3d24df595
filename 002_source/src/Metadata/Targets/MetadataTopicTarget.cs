/*
 * A metadata target that carries the topic object itself, in addition to the TargetId and
 * TargetType it inherits. DsbTopic is registered as a service known type so that WCF can serialize
 * the topic.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

using Framework.Interfaces.DataSourceBus;

namespace Framework.Interfaces.Metadata.Targets
{
	#region Topic Metadata Target

	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Metadata", Name = "MetadataTopicTarget")]
	[ServiceKnownType(typeof(DsbTopic))]
	[Serializable]
	public class MetadataTopicTarget : MetadataTarget
	{
		#region Public Properties

		[DataMember(Name = "Topic", Order = 0)]
		public DsbTopic Topic { get; set; }

		#endregion
	}

	#endregion
}
