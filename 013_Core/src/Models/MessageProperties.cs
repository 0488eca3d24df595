/*
 * Holds the string keys used to read and write message properties and payload fields. The keys are
 * grouped by content type. The same text is reused across groups, so a key only has meaning
 * alongside the message's content type. Because these are const values, changing one changes the
 * wire format for every caller compiled against it.
 */
namespace DraveDex.Cloud.Core.Models
{
    /// <summary>
    /// Names of content-type specific properties 
    /// </summary>
    public static class MessageProperties
    {
        // All message properties
        public const string Version = "version";
        /// <summary>
        /// Holds the key under which the content-type name is stored. The file upload and generic
        /// groups below use the different keys "file-content-type" and "payload-content-type", so
        /// the three never collide.
        /// </summary>
        public const string ContentType = "content-type";
        public const string GeneratedAt = "generated-at";
        public const string CorrelationId = "correlation-id";
        public const string TriggerAction = "trigger-action";

        // Heartbeat Message Properties
        public const string HeartbeatStart = "start";
        /// <summary>
        /// "sequence" is also the value of DataSequenceValue and FragmentSequence. A lookup by this
        /// key alone cannot tell which group's field it is.
        /// </summary>
        public const string HeartbeatSequence = "sequence";
        public const string HeartbeatInterval = "interval";
        public const string HeartbeatProperties = "properties";
        public const string HeartbeatAgentLogEntries = "log-entries";
        /// <summary>
        /// The agent log entry fields use short keys ("pri", "msg", "id", "ts", "loc"). "id" is
        /// shared with SiteId and FragmentId.
        /// </summary>
        public const string HeartbeatAgentLogPriority = "pri";
        public const string HeartbeatAgentLogMessage = "msg";
        public const string HeartbeatAgentLogId = "id";
        public const string HeartbeatAgentLogTimestamp = "ts";
        public const string HeartbeatAgentLogTarget = "loc";

        // File Upload Message Properties
        public const string FileUploadName = "filename";
        public const string FileUploadContentType = "file-content-type";
        public const string FileUploadSuccess = "success";

        // Series Message Properties (Sequence, TimeSeries, BurstRMS)
        public const string DataSequenceSet = "sequence-set";
        /// <summary>
        /// "sequence-set" wraps entries whose own sequence field is keyed "sequence".
        /// </summary>
        public const string DataSequenceValue = "sequence";
        public const string DataPayload = "payload";
        public const string DataTag = "tag";
        public const string DataReadings = "readings";
        /// <summary>
        /// Each reading is stored as a pair keyed "t" and "v".
        /// </summary>
        public const string ReadingTimestamp = "t";
        public const string ReadingValue = "v";

        // BurstRMS has trigger data
        public const string BurstTriggerTimestamp = "trigger";

        /// <summary>
        /// The source settings keys have no group comment. "timestamp" here has the same value as
        /// EventTimestamp.
        /// </summary>
        public const string SettingSource = "source";
        public const string SettingChanged = "changed";
        public const string SettingSettings = "settings";
        public const string SettingName = "name";
        public const string SettingValue = "value";
        public const string SettingTimestamp = "timestamp";

        // Waveform events include a condensed tag :-( and a number of samples.
        public const string WaveformTag = "tag";
        public const string WaveformTriggerTime = "trigger-time";
        public const string WaveformFirstPointTime = "first-point-time";
        public const string WaveformSamples = "samples";
        public const string WaveformSamplingFrequency = "sampling-frequency";

        // All Generic events have a tag.
        public const string EventTag = "tag";
        public const string EventTimestamp = "timestamp";
        public const string EventSchema = "schema";

        // Site Information has a registration payload that has a different URN.
        public const string SiteId = "id";
        public const string SiteUrn = "urn";
        public const string SitePlatform = "platform";
        public const string SitePlatformVersion = "platform-version";
        public const string SiteAgent = "agent";
        public const string SiteAgentVersion = "agent-version";
        public const string SiteAgentHost = "agent-host";
        public const string SiteProperties = "properties";
        public const string SiteTags = "tags";
        public const string SiteTagMetadata = "tag-metadata";
        public const string SiteTagKey = "key";
        public const string CustomerRegistration = "customer-reg";

        // Endpoint Data Fragment Properties.
        public const string FragmentId = "id";
        public const string FragmentSequence = "sequence";
        public const string FragmentIsFinal = "isfinal";
        public const string FragmentData = "data";

        // Cloud Commnd and acknowledgement payloads
        public const string Commands = "commands";
        public const string CommandResponses = "responses";

        // Data Quality message payload
        public const string QualityDetails = "details";
        public const string QualityReason = "reason";

        // Generic event payload. The Generic events should have this property.
        public const string GenericContentType = "payload-content-type";
        public const string GenericPayload = "payload";
    }
}
