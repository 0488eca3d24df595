/*
 * A serializable request contract that names a view-node context, a topic id and a Start-to-End
 * time window, together with a time zone.
 */
using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Hierarchy
{
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Hierarchy", Name = "HierarchyNodeDataRequest")]
	[Serializable]
	public class HierarchyNodeDataRequest
	{
		#region Constructors

		public HierarchyNodeDataRequest()
		{
			// The time zone defaults to the local zone of whichever process builds the request.
			// DataContractSerializer does not run constructors, so a deserialized request gets its
			// TimeZone only from the incoming data.
			TimeZone = TimeZoneInfo.Local;
		}

		#endregion

		#region Public Properties

		[DataMember(Name = "ViewNodeContext", Order = 0)]
		public string ViewNodeContext { get; set; }

		[DataMember(Name = "TopicId", Order = 0)]
		public long TopicId { get; set; }

		[DataMember(Name = "Start", Order = 0)]
		public DateTime Start { get; set; }

		[DataMember(Name = "End", Order = 0)]
		public DateTime End { get; set; }

		[DataMember(Name = "TimeZone", Order = 0)]
		public TimeZoneInfo TimeZone { get; set; }

		#endregion
	}
}
