using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures {
	/// <summary>
	/// A real time value of one topic of one device.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/CommonDataStructures", Name = "RealTimeValue")]
	public class RealTimeValue {
		/// <summary>
		/// Both members share Order 0, so the serializer orders them alphabetically. The fixed
		/// Names keep the wire format stable if the properties are renamed.
		/// </summary>
		[DataMember(Name = "DeviceId", Order = 0)]
		public long DeviceId { get; set; }

		[DataMember(Name = "TopicId", Order = 0)]
		public long TopicId { get; set; }
	}
}
