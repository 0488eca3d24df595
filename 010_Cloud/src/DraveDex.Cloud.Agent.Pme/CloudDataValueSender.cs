using System;
using ValreNex.SystemLog;
using DraveDex.Cloud.Core.ExtractionProfile;
using DraveDex.Cloud.Core.Models;

namespace DraveDex.Cloud.Agent.Pme
{
    /// <summary>
    /// Sends parsed data readings to the cloud.
    /// </summary>
    public sealed class CloudDataValueSender : ValueSender, IDisposable
    {
        private readonly CloudDataMessenger _messenger;

        /// <summary>
        /// Creates an instance of the CloudDataValueSender.
        /// </summary>
        /// <param name="extractionProfile">The extraction profile that determines what values to send. Cannot be null.</param>
        public CloudDataValueSender(IExtractionProfile extractionProfile)
            : base(extractionProfile)
        {
            _messenger = new CloudDataMessenger();
        }
        
        /// <summary>
        /// Each message reaching this point has already passed CanSend. It is logged at debug
        /// priority and handed to the messenger unchanged.
        /// </summary>
        protected override void SendMessage(string dataKey, DateTime timestampUtc, CloudAgentMessage dataMessage)
        {
            // Debug Message
            Logger.Write(LogPriority.Debug, "Cloud Agent", LogCategory.Supporting, $"Sending data message: {dataMessage}");
            _messenger.Send(dataMessage);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The messenger is created by this sender's constructor, so the sender owns it and
                // releases it before the base class releases the monitor and profile.
                _messenger.Dispose();
            }
            
            base.Dispose(disposing);
        }
    }
}
