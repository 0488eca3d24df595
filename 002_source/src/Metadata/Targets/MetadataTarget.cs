using System;
using System.Runtime.Serialization;

namespace Framework.Interfaces.Metadata.Targets
{
	#region Metadata Target

	/// <summary>
	/// 	<para>A base data structure describing the thing to which metadata gets applied.</para>
	///   A target may be
	///  <list type="bullet">
	///   <item><description>Topic</description></item>
	///   <item><description>Service</description></item>
	///   <item><description>Service Frame</description></item>
	///   <item><description>Service Point</description></item>
	///   <item><description>Device</description></item>
	///   <item><description>Device Frame</description></item>
	///   <item><description>Module Address</description></item>
	///  </list>
	/// </summary>
	[DataContract(Namespace = "http://contracts.example/power/services/2012/01/Metadata", Name = "MetadataTarget")]
	[Serializable]
	public class MetadataTarget
	{
		#region Public Properties

		/// <summary>
		/// 	The BASE 10 UNIQUE identifier for the target.
		/// </summary>
		[DataMember(Name = "TargetId", Order = 0)]
		public long TargetId { get; set; }

		/// <summary>
		/// 	The target type which defines what TargetId uniquely identifies.
		/// </summary>
		[DataMember(Name = "TargetType", Order = 0)]
		public string TargetType { get; set; }

		#endregion
	}

	#endregion
}
