/*
 * Declares a public class that holds no members, state or behavior.
 */
using System.Collections.Concurrent;
using AgentWrapper;

namespace DraveDex.Cloud.Agent.Dsp.Adapter
{
    public class IotAgentContext
    {
    }
}
