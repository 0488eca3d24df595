namespace DraveDex.Cloud.Core.Commands
{
    /// <summary>Contains known names of properties contained within cloud commands</summary>
    public static class CommandProperties
    {
        /// <summary>The unique command name</summary>
        public const string Name = "name";

        /// <summary>The command correlation identifier</summary>
        public const string CorrelationId = "correlation-id";

        /// <summary>The data version number</summary>
        public const string Version = "version";

        /// <summary>The response status</summary>
        public const string ResponseStatus = "status";

        /// <summary>The response code</summary>
        public const string ResponseCode = "code";

        /// <summary>The response details</summary>
        public const string ResponseDetails = "details";

        /// <summary>Collection containing the response information</summary>
        public const string ResponseProperties = "properties";

        /// <summary>The ping message</summary>
        public const string PingMessage = "message";

        // Local System Extract

        /// <summary>The tag keys to return</summary>
        public const string ExtractTagKeys = "tag-keys";

        /// <summary>The agent host name</summary>
        public const string ExtractAgentHost = "agent-host";

        /// <summary>The extract generation time</summary>
        public const string ExtractGeneratedAt = "generated-at";

        // Bulk Data
        /// <summary>The name of the collection containing the requests</summary>
        public const string BulkDataRequests = "requests";

        /// <summary>The content type of the request</summary>
        public const string BulkRequestContentType = "content-type";

        /// <summary>The tag of the requested bulk data</summary>
        public const string BulkRequestTag = "tag";

        /// <summary>The request start time</summary>
        public const string BulkRequestStart = "start";

        /// <summary>The request end time</summary>
        public const string BulkRequestEnd = "end";

        // Immediate Data

        /// <summary>The tag key request in an immediate data request</summary>
        public const string ImmediateTagKeys = "tag-keys";

        /// <summary>The platform request for immediate data</summary>
        public const string ImmediatePlatformRequests = "platform";

        /// <summary>The response data with an immediate data request</summary>
        public const string ImmediateResponseData = "data";

        /// <summary>The immediate data sample name</summary>
        public const string ImmediateReadingName = "name";

        /// <summary>The immediate data sample value</summary>
        public const string ImmediateReadingValue = "value";

        /// <summary>The immediate data sample UTC time</summary>
        public const string ImmediateReadingTimestampUtc = "timestamp-utc";

        /// <summary>The immediate data sample quality</summary>
        public const string ImmediateReadingQuality = "quality";

        /// <summary>The trigger action for the command</summary>
        public const string TriggerAction = "trigger-action";

        /// <summary>The list of diagnostics targets</summary>
        public const string DiagnosticsTargets = "targets";

        // Settings Properties
        /// <summary>Collection (dictionary) of tokens in a configuration command</summary>
        public const string Tokens = "tokens";

        /// <summary>Collection (dictionary) of addresses in a configuration command</summary>
        public const string Addresses = "addresses";

        /// <summary>Collection (dictionary) of settings in a configuration command</summary>
        public const string Settings = "settings";
    }
}
