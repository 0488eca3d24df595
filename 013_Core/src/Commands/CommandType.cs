namespace DraveDex.Cloud.Core.Commands
{
    /// <summary>Contains the strings for all the supported commands recognized by the cloud agent</summary>
    public static class CommandType
    {
        #region Bulk Data Collection

        /// <summary>The bulk data collection</summary>
        public const string BulkData = "BulkData";

        #endregion

        #region Diagnostics Data Collection

        /// <summary>The diagnostics request command</summary>
        public const string DiagnosticsRequest = "DiagnosticsRequest";

        /// <summary>The diagnostics reset command</summary>
        public const string DiagnosticsReset = "DiagnosticsReset";

        #endregion

        #region Immediate Data Collection

        /// <summary>The immediate data collection</summary>
        public const string ImmediateData = "ImmediateData";

        #endregion

        #region Ping Command

        /// <summary>Ping command string</summary>
        public const string Ping = "Ping";

        #endregion

        #region Full tree data extraction

        /// <summary>The local system extraction command</summary>
        public const string SystemDiscovery = "SystemDiscovery";

        #endregion

        #region Update Tag List Command

        /// <summary>The command to update the tag inclusion list</summary>
        public const string UpdateTagList = "UpdateTagList";

        #endregion

        /// <summary>The command to update configuration information for the agent</summary>
        public const string UpdateAgentConfiguration = "UpdateAgentConfiguration";

        /// <summary>The command to read the configuration information of the agent</summary>
        public const string ReadAgentConfiguration = "ReadAgentConfiguration";

        #region Unknown

        /// <summary>Unknown command string</summary>
        public const string Unknown = "Unknown";

        #endregion
    }
}
