/*
 * Holds the string values that name a message's content type. Each constant is built with nameof,
 * so its value is exactly its own identifier; for example, BurstRms is "BurstRms".
 */
namespace DraveDex.Cloud.Core.Models
{
    /// <summary>
    /// Version 1 content type values.
    /// </summary>
    public static class MessageContentType
    {
        /// <summary>
        /// These are const fields, so callers compile the literal text into their own code.
        /// Renaming an identifier here also changes the value sent on the wire.
        /// </summary>
        public const string Heartbeat = nameof(Heartbeat);
        public const string FileUpload = nameof(FileUpload);
        public const string TimeSeries = nameof(TimeSeries);
        public const string Waveform = nameof(Waveform);
        public const string Event = nameof(Event);
        public const string SourceSettings = nameof(SourceSettings);
        public const string BurstRms = nameof(BurstRms);
        public const string SiteInformation = nameof(SiteInformation);
        public const string Fragment = nameof(Fragment);
        public const string Command = nameof(Command);
        public const string CommandResponse = nameof(CommandResponse);
        public const string DataQuality = nameof(DataQuality);

        /// <summary>
        /// Generic and TelemetryClient are grouped apart from the version 1 list above, but their
        /// values are built the same way.
        /// </summary>
        public const string Generic = nameof(Generic);

        public const string TelemetryClient = nameof(TelemetryClient);
    }
}
