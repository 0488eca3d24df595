/*
 * Device identity and network details as settable strings plus a NetworkBearer value; nothing here
 * validates or limits them, so any rules on nulls or formats lie with whoever consumes the model.
 */
namespace AgentWrapper.WrapperModels
{
	public class DeviceInfoModel
	{
		public string Manufacturer { get; set; }
		public string ModelNumber { get; set; }
		public string SerialNumber { get; set; }
		public string FirmwareVersion { get; set; }
		public string HardwareVersion { get; set; }
		public string SoftwareVersion { get; set; }
		public NetworkBearer NetworkBearer { get; set; }
		public string APN { get; set; }
		public string IMSI { get; set; }
		public string CountryCode { get; set; }
		public string ZoneName { get; set; }
	};
}
