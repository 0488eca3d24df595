namespace Framework.Common.Auditing
{
    /// <summary>
    /// Enumeration of the audit categories for software actions that affect
    /// the state of the system. Audit categories must be well known by
    /// both the application programmer and the log viewer.
    /// </summary>
    public static class SoftwareAuditCategory
    {
        #region Data Members

        /// <summary>
        /// Represents a general software error, which is a generic error for an error category
        /// </summary>
        public const string GeneralError = "AuditSoftwareGeneralError";

        /// <summary>
        /// Represents a Scheduled Event - Succeeded in software audits
        /// </summary>
        public const string ScheduledEventSucceeded = "AuditSoftwareScheduledEventSucceeded";

        /// <summary>
        /// Represents a Scheduled Event - Failed in software audits
        /// </summary>
        public const string ScheduledEventFailed = "AuditSoftwareScheduledEventFailed";

        /// <summary>
        /// Represents an Unhandled Exception software audits
        /// </summary>
        public const string UnhandledException = "AuditSoftwareUnhandledException";

        /// <summary>
        /// Indicates an action has occurred in the software that requires a user action to resolve or follow up.
        /// </summary>
        public const string UserActionRequired = "AuditSoftwareUserActionRequired";

        #endregion Data Members
    }
}
