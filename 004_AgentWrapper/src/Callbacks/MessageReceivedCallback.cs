/*
 * Carries a received message model together with its agent error code.
 */
using AgentWrapper.WrapperModels;

namespace AgentWrapper.Callbacks
{
	public class MessageReceivedCallback
	{
		public AgentMessageModel MessageModel { get; set; }
		public IotHubAgentError Error { get; set; }
	}
}
