/*
 * Adapter-level agent lifecycle states; native states without a mapping become Unknown.
 */
namespace DraveDex.Cloud.Agent.Dsp.Adapter
{
    public enum AgentState
    {
        Unknown = -1,
        NotLoaded = 0,
        Shutdown = 1,
        Stopped = 2,
        Running = 3
    }
}
