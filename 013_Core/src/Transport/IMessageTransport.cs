/*
 * Declares two sinks, telemetry and file upload, each receiving a message plus its serialized
 * text.
 */
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// Transport sinks for data.
    /// </summary>
    public interface IMessageTransport
    {
        void SendTelemetry(CloudAgentMessage message, string serializedMessage);
        void FileUpload(CloudAgentMessage message, string serializedMessage);
    }
}
