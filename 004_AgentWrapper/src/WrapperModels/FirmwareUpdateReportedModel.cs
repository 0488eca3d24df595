/*
 * Reported firmware update shape in which version, status and error are all strings;
 * FirmwareStatus lists status names but is not tied to Status by type.
 */
namespace AgentWrapper.WrapperModels
{
	public class FirmwareUpdateReportedModel
	{
		public FirmwareUpdateProperties FirmwareUpdate { get; set; }

		public class FirmwareUpdateProperties
		{
			public string FirmwareVersion { get; set; }
			public string Status { get; set; }
			public string Error { get; set; }
		};

		public enum FirmwareStatus
		{
			UNKNOWN,
			UP_TO_DATE,
			ACKNOWLEDGED,
			DOWNLOADING,
			INSTALLING,
			FAILED
		}
	}
}
