using System;
using System.Security;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Diagnostics;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Core.Transport
{
    /// <summary>
    /// Message sender.
    /// </summary>
    public interface ICloudDataClient : ICloudDataSender, IDisposable
    {
        /// <summary>
        /// Gets or sets the diagnostics details for the cloud module.
        /// </summary>
        ICloudMessageDiagnostics Diagnostics { get; set; }

        /// <summary>
        /// Configurable event that is called when new Commands are received by the cloud data
        /// client. Don't use the confirmation callbacks for command processing or for
        /// checking responses.
        /// </summary>
        EventHandler<CloudCommandEventArgs> CommandReceived { get; set; }

        /// <summary>
        /// Opens the network channel configured with the connection string.
        /// </summary>
        /// <param name="connectionString">Cloud connection string as a SecureString.</param>
        void Start(SecureString connectionString);
        /// <summary>
        /// Opens the network channel configured with the connection string.
        /// </summary>
        /// <param name="connectionString">Cloud connection string as a SecureString.</param>
        /// <param name="trigger">State clearing metadata indicating what triggered a startup.</param>
        void Start(SecureString connectionString, string trigger);
    }

    /// <summary>
    /// Cloud sender interface that raises eventws for confirmation.
    /// </summary>
    public interface ICloudDataSender
    {
        /// <summary>
        /// Queues up a message for transmission to the cloud.
        /// </summary>
        /// <param name="message">Message to upload.</param>
        void Send(CloudAgentMessage message);

        /// <summary>
        /// Uploads a message for transmission to the cloud.
        /// </summary>
        /// <param name="message">File upload message to upload.</param>
        void Upload(CloudAgentMessage message);

        /// <summary>
        /// Uploads a text file wrapped in file upload message construction for transmission to the cloud.
        /// </summary>
        /// <param name="fileName">Filename to construct file upload message.</param>
        /// <param name="content">File content to upolad.</param>
        void Upload(string fileName, string content);

        /// <summary>
        /// Gets last successful send time. This is based on the confirmation callback
        /// from Azure.
        /// </summary>
        DateTime LastSendTime { get; }

        /// <summary>
        /// Gets last successful confirmation callback time.
        /// </summary>
        DateTime LastConfirmTime { get; }

        /// <summary>
        /// Gets the number of messages sent. This is the number of messages sent to
        /// Azure IoT Hub.
        /// </summary>
        long MessagesSent { get; }

        /// <summary>
        /// Gets the number of messages confirmed by the cloud platform.
        /// </summary>
        long MessagesConfirmed { get; }
    }
}
