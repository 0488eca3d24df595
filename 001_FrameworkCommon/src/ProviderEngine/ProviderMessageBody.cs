/*
 * Carries serialized result text and its content type as a message body.
 */
namespace Framework.Common.ProviderEngine
{
	public class ProviderMessageBody
	{
		public string ContentType { get; set; }
		public string SerializedData { get; set; }
	}
}
