namespace Framework.Common.Auditing
{
    /// <summary>
    /// Enumeration of the audit categories for user actions that affect
    /// the state of the system. Audit categories must be well known by
    /// both the application programmer and the log viewer.
    /// </summary>
    public static class UserAuditCategory
    {
        #region Data Members

        /// <summary>
        /// Represents an User Account - Change in user audits
        /// </summary>
        public const string AccountChange = "AuditUserAccountChange";

        /// <summary>
        /// Represents an User Direct Authentication - Login in user audits
        /// </summary>
        public const string AuthenticationLogOn = "AuditUserAuthenticationLogin";

        /// <summary>
        /// Represents an User Direct Authentication - Logout in user audits
        /// </summary>
        public const string AuthenticationLogOff = "AuditUserAuthenticationLogout";

        /// <summary>
        /// Represents an User Configuration - Change in user audits
        /// </summary>
        public const string ConfigurationChange = "AuditUserConfigurationChange";

        /// <summary>
        /// Represents an User Installation - in user audits
        /// </summary>
        public const string Installation = "AuditUserInstallation";

        /// <summary>
        /// Represents an User Upload Artifact - in user audits
        /// </summary>
        public const string UploadArtifact = "AuditUserUploadArtifact";

        #endregion Data Members
    }
}
