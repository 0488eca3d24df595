using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Framework.Interfaces.CommonDataStructures
{
    /// <summary>
    /// This value will have the 0x01 flag set if and only if the value was retrieved from the lookup and had a quality
    /// of TelemetryQuality:Good. The 2 (Bad) flag is set for values not meeting the TelemetryQuality:Good requirement.
    /// </summary>
	[DataContract(Namespace = "http://power-platform.example/power/services/2012/01/CommonDataStructures", Name = "DataQuality")]
    [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue", Justification = "The term 'Unknown' is more descriptive in this situation than 'None'.")]
    [System.Flags]
	public enum DataQuality
	{
		/// <summary>
		/// Unknown status.
		/// </summary>
		[EnumMember]
        Unknown = 0,

		/// <summary>
		/// Marked as good.
		/// </summary>
		[EnumMember]
        Good = 1,

		/// <summary>
		/// Marked as bad.
		/// </summary>
		[EnumMember]
        Bad = 2,

		/// <summary>
		/// Marked as not applicable.
		/// </summary>
		[EnumMember]
        NotApplicable = 4,

		/// <summary>
		/// Marked as disabled.
		/// </summary>
		[EnumMember]
        Disabled = 8
	}
}
