using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using DraveDex.Cloud.Core.Commands;
using DraveDex.Cloud.Core.Configuration;
using DraveDex.Cloud.Core.Transport;

namespace DraveDex.Cloud.Core
{
    /// <summary>
    /// Provides an implementation of the <see cref="SiteInformationScheduler"/> that uses tracking to determine
    /// if a resend is necessary.
    /// </summary>
    public abstract class TrackingSiteInformationScheduler : SiteInformationScheduler
    {
        /// <summary>
        /// Configuration setting key for how long to wait after sending a tag list before
        /// determining that the tag list did not appear and the entities need to resend their 
        /// collection.
        /// </summary>
        private const string TAG_LIST_TIMEOUT_SETTING = "TagListReceiveTimeoutMinutes";

        /// <summary>
        /// Default value for the <see cref="TAG_LIST_TIMEOUT_SETTING"/>.
        /// </summary>
        private const int DEFAULT_TAG_LIST_TIMEOUT_MINUTES = 30;

        /// <summary>
        /// Minimum value for the <see cref="TAG_LIST_TIMEOUT_SETTING"/>.
        /// </summary>
        private const int MINIMUM_TAG_LIST_TIMEOUT_MINUTES = 10;

        /// <summary>
        /// Maximum value for the <see cref="TAG_LIST_TIMEOUT_SETTING"/>.
        /// </summary>
        private const int MAXIMUM_TAG_LIST_TIMEOUT_MINUTES = 720;

        /// <summary>
        /// Provides a connection to the cloud agent instance.
        /// </summary>
        private readonly ICloudDataClient _cloudClient;

        /// <summary>
        /// Tracks whether "tag list late" was logged to the error console.
        /// </summary>
        private bool _resendLogged;

        /// <summary>
        /// Gets a value indicating whether the UpdateTagList command has been received
        /// from the cloud agent in a reasonable amount of time after sending site information.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the cloud has failed to respond to the site information
        /// in a reasonable amount of time; otherwise <c>false</c>.
        /// </returns>
        public bool IsTagListLate
        {
            get
            {
                Trace(string.Format("Tag List Received: {0} ({1:s})({2:s})", IsTagListReceived, LastTagListReceiveTimeUtc, LastSiteInfoSendTimeUtc));
                // Receipt wins regardless of elapsed time, so the timeout matters only while no
                // tag list has arrived since the last send.
                if (IsTagListReceived)
                {
                    return false;
                }

                // Strictly greater, so an elapsed time equal to the timeout is not yet late.
                var isLate = ElapsedSinceLastSend > TagListReceiveTimeout;
                Trace(string.Format("Tag List Late: {0} ({1:c})({2:c})", isLate, ElapsedSinceLastSend, TagListReceiveTimeout));
                return isLate;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the UpdateTagList command has been received after the 
        /// last time we sent our site information.
        /// </summary>
        public bool IsTagListReceived => LastTagListReceiveTimeUtc >= LastSiteInfoSendTimeUtc;

        /// <summary>
        /// Gets or sets the amount of time to wait after a site information is sent before it is considered
        /// to be too late and should be resent.
        /// </summary>
        /// <value>
        /// Default is 30 minutes but is configurable using the <c>TagListReceiveTimeoutMinutes</c> setting.
        /// </value>
        public TimeSpan TagListReceiveTimeout { get; set; }

        /// <summary>
        /// Gets the time (UTC) when the last tag list instance (command) was received from the cloud agent.
        /// </summary>
        public DateTime LastTagListReceiveTimeUtc { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Creates a new instance of this <see cref="TrackingSiteInformationScheduler"/> class using the specified
        /// cloud <paramref name="client"/>.
        /// </summary>
        /// <param name="client">
        /// Client used to communicate with the cloud.
        /// </param>
        protected TrackingSiteInformationScheduler(ICloudDataClient client)
        {
            if (client == null) throw new ArgumentNullException(nameof(client));

            _cloudClient = client;
            _cloudClient.CommandReceived += MonitorTagListCommand;

            // Called here so TagListReceiveTimeout is set before the first check. Its default of
            // TimeSpan.Zero would make any elapsed time late.
            UpdateTagListTimeout();
        }

        /// <summary>
        /// Tracks receipt of the "UpdateTagList" command from the cloud agent.
        /// </summary>
        /// <param name="sender">
        /// Client that received the cloud agent message.
        /// </param>
        /// <param name="e">
        /// Event arguments containing the command sent by the cloud agent.
        /// </param>
        private void MonitorTagListCommand(object sender, CloudCommandEventArgs e)
        {
            Trace("Received command.");

            // Only the first command named "UpdateTagList" with a "tag-keys" property is
            // considered. Other commands in the batch are ignored.
            var command = e?.Commands?.FirstOrDefault(c => c.IsCommand("UpdateTagList", "tag-keys"));
            if (command != null)
            {
                // Returns before the timestamp is recorded, so the tag list stays late while this
                // setting is true.
                if ("IgnoreTagListCommandForTrackingTest".IsSettingActive())
                {
                    CloudLog.WriteInformation(LogTarget, "Received and IGNORED a tag list command.");
                    return;
                }
                Trace("Received tag list command.");
                // Recorded before the host check, so a command for another host still counts as
                // received and only logs a warning.
                LastTagListReceiveTimeUtc = DateTime.UtcNow;

                var tagList = command.ToObject<UpdateTagListCommand>();
                if (!tagList.IsSameHost())
                {
                    SingleLogger.WriteWarning($"Unexpected agent host in tag list command: {tagList.AgentHost}");
                }
            }
        }

        /// <summary>
        /// Handles any internal updates as a result of the setting changing outside of the normal propogation of change events.
        /// </summary>
        protected override void OnCloudAgentSettingsChanged(CloudSettingsChangedEventArgs args)
        {
            base.OnCloudAgentSettingsChanged(args);

            // Re-reads the setting after base handling. This overwrites any value assigned to
            // TagListReceiveTimeout directly.
            UpdateTagListTimeout();
        }

        private void UpdateTagListTimeout()
        {
            int minutes = CloudAgentSettings.GetValue(
                TAG_LIST_TIMEOUT_SETTING, 
                DEFAULT_TAG_LIST_TIMEOUT_MINUTES,
                MINIMUM_TAG_LIST_TIMEOUT_MINUTES, 
                MAXIMUM_TAG_LIST_TIMEOUT_MINUTES);

            // For example, a setting of 30 gives a 00:30:00 timeout.
            TagListReceiveTimeout = TimeSpan.FromMinutes(minutes);
        }

        /// <summary>
        /// Performs method-specific logic to determine whether site information should be resent.
        /// </summary>
        /// <param name="state">
        /// State of the sender, timer, and other statistics associated with the class.
        /// </param>
        /// <returns>
        /// <c>true</c> if a resend is required; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsSendRequired(SendState state)
        {
            if (state == null) throw new ArgumentNullException(nameof(state));

            // Lateness forces a resend without consulting the base decision.
            if (IsTagListLate)
            {
                Trace($"Tag list is late: {ElapsedSinceLastSend:c} ({_resendLogged})");
                SingleLogger.WriteInformation(ref _resendLogged, $"Tag list has not been received in {ElapsedSinceLastSend.TotalMinutes:0} minutes. Resending site information.");
                return true;
            }

            // Cleared once the tag list is no longer late, so the next late period is logged
            // again.
            _resendLogged = false;

            return base.IsSendRequired(state);
        }

        /// <summary>
        /// Sends the specified <paramref name="information"/> to the cloud.
        /// </summary>
        /// <param name="information">
        /// Information to send to the cloud.
        /// </param>
        protected override void SendSiteInformation(Models.SiteInformation information)
        {
            _cloudClient.Send(information);
        }
    }
}
