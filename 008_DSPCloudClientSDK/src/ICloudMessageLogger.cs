/*
 * Contract for recording whether a cloud message succeeded or failed, with its direction, id and
 * content.
 */
using DraveDex.Cloud.Core.Diagnostics;

namespace DraveDex.Cloud.Agent.Dsp
{
    public interface ICloudMessageLogger
    {
        void Success(MessageDirection direction, string messageId, string content);

        void Fail(MessageDirection direction, string messageId, string content);
    }
}
