/*
 * Tags each adapter log event with the origin of its message.
 */
namespace DraveDex.Cloud.Agent.Dsp.Adapter
{
    public enum IotAgentLogSource
    {
        Other,
        NativeAgent,
        AgentWrapper,
        DspAgent,
    }
}
