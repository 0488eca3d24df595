/*
 * Listens on the shared local queue and turns incoming messages into events. A data message whose
 * payload is a CloudAgentMessage is raised through DataReady. A ThrottleControlMessage becomes a
 * CloudDataQualityMessage that is also raised through DataReady. A LocalCommandMessage is parsed
 * and raised as LocalCommandReceived. The constructor wires both callbacks, but nothing is
 * received until Start is called.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ValreNex.Messaging;
using ValreNex.SystemLog;
using DraveDex.Cloud.Core.Models;


namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// The constructor rejects null, so DataReady handlers can rely on Data being set.
    /// </summary>
    public class CloudAgentMessageEventArgs : EventArgs
    {
        public CloudAgentMessageEventArgs(CloudAgentMessage data)
        {
            if (data == null)
                throw new ArgumentNullException("data");

            Data = data;
        }

        public CloudAgentMessage Data { get; }
    }

    public sealed class CloudDataForwarder : IDisposable
    {

        /// <summary>
        /// Occurs when data is ready for transfer to the cloud service.
        /// </summary>
        public event EventHandler<CloudAgentMessageEventArgs> DataReady;
        public event EventHandler<LocalCommandEventArgs> LocalCommandReceived;

        public CloudDataForwarder()
        {
            _listener = new QueueListener(QueueIdentity);
            _listener.InitializeClient(UploadMessage, HandleCommands);
        }
      
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "DraveDex.Cloud.Core.Models.CloudDataQualityMessage.set_Message(System.String)")]
        private void HandleCommands(ControlMessage obj)
        {
            // Throttle updates are reported as a scheduled data-quality message, for example
            // Details "Throttled=True". The return keeps them from being treated as commands.
            if (obj is ThrottleControlMessage throttlingUpdate)
            {
                var dataCollectionMessage = new CloudDataQualityMessage
                {
                    Details = $"Throttled={throttlingUpdate.ThrottleActive}",
                    Reason = DataQualityReason.Scheduled
                };

                OnDataReady(dataCollectionMessage);
                return;
            }
            // Control messages of any other type are ignored.
            if (!(obj is LocalCommandMessage localMessage))
            {
                return;
            }
            OnLocalCommandReceived(new LocalCommandEventArgs(localMessage.ParseCommands(), localMessage.User));
        }

        /// <summary>
        /// Starts listening to the message queue. 
        /// </summary>
        public void Start()
        {
            // Repeated Start calls do nothing, so Listen runs at most once per instance.
            if (_started)
                return;

            _listener.Listen();
            _started = true;

            ValreNex.SystemLog.Logger.WriteDiagnostic(LOG_TARGET, "Listening on message queue.");
        }

        private void UploadMessage(DataMessage msmqMessage)
        {
            // Null messages and payloads of any other type are dropped without raising an event.
            var uploadMessage = msmqMessage?.Payload as CloudAgentMessage;
            if (uploadMessage == null)
                return;

            OnDataReady(uploadMessage);
        }

        private void OnDataReady(CloudAgentMessage data)
        {
            // Copying the delegate first means a handler that unsubscribes after the null check
            // cannot cause a null call.
            var local = DataReady;
            if (local != null)
                local(this, new CloudAgentMessageEventArgs(data));
        }

        public void Dispose()
        {
            _listener.Shutdown();
            _listener.Dispose();
        }

        /// <summary>
        /// Initializes the standard message queues.
        /// </summary>
        public static void InitializeMessageQueue()
        {
            MessageHelper.InitializeStandardQueues(QueueIdentity);
        }

        private void OnLocalCommandReceived(LocalCommandEventArgs e)
        {
            LocalCommandReceived?.Invoke(this, e);
        }

        /// <summary>
        /// CloudCommandMessenger and LocalCommandMessage use this same read-only identity, so all
        /// of them address one queue.
        /// </summary>
        public static QueueIdentity QueueIdentity { get; } = QueueIdentity.GetLocalQueueIdentity("cloudagent").MakeReadOnly();
        private const string LOG_TARGET = "Cloud Agent";

        private bool _started;
        private readonly QueueListener _listener;
    }
}
