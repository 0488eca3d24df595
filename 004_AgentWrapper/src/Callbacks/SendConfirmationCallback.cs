/*
 * Carries the id of a sent message and its agent error code.
 */
namespace AgentWrapper.Callbacks
{
	public class SendConfirmationCallback
	{
		public string MessageId { get; set; }
		public IotHubAgentError Error { get; set; }
	}
}
