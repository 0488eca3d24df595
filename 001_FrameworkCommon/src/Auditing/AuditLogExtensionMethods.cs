using System;
using System.Diagnostics.CodeAnalysis;
using Framework.Interfaces.Diagnostic;

namespace Framework.Common.Auditing
{
    /// <summary>
    /// Helper methods with known audit types
    /// </summary>
    [LogCollector]
    public static class AuditLogExtensionMethods
    {
        /// <summary>
        /// Log an audit entry for a user successfully uploading an artifact to the system.
        /// </summary>
        /// <param name="auditLog">The Log to write to.</param>
        /// <param name="user">User performing the upload</param>
        /// <param name="module">The originating module</param>
        /// <param name="artifact">The artifact uploaded</param>
        public static void WriteUploadArtifact(this IAuditLog auditLog, string user, string module, string artifact)
        {
            // Extension methods can be called on a null receiver, so this guard turns that into an
            // ArgumentNullException naming the log instead of a NullReferenceException inside
            // AuditUser. Every method below repeats it.
            if (auditLog == null)
            {
                throw new ArgumentNullException(nameof(auditLog));
            }

            // The caller supplies the module here. The account, install and log on/off entries
            // pass null for it.
            auditLog.AuditUser(user, module, UserAuditCategory.UploadArtifact, artifact);
        }

        /// <summary>
        /// Log an audit entry for a user changing a configured parameter.
        /// </summary>
        /// <param name="auditLog">The Log to write to.</param>
        /// <param name="user">User performing the configuration change</param>
        /// <param name="module">The module changed.</param>
        /// <param name="description">The change description</param>
        public static void WriteConfigurationChange(this IAuditLog auditLog, string user, string module, string description)
        {
            if (auditLog == null)
            {
                throw new ArgumentNullException(nameof(auditLog));
            }

            auditLog.AuditUser(user, module, UserAuditCategory.ConfigurationChange, description);
        }

        /// <summary>
        /// Log an audit entry for user account changes.
        /// </summary>
        /// <param name="auditLog">The Log to write to.</param>
        /// <param name="user">User performing the change</param>
        /// <param name="targetUser">User being changed</param>
        /// <param name="description">The change description</param>
        [SuppressMessage(
            "Microsoft.Usage",
            "CA1801:ReviewUnusedParameters",
            MessageId = "targetUser")]
        public static void WriteUserAccountChange(
            this IAuditLog auditLog,
            string user,
            string targetUser,
            string description)
        {
            if (auditLog == null)
            {
                throw new ArgumentNullException(nameof(auditLog));
            }

            // targetUser does not reach the log. The entry holds only the acting user, the
            // category and the description, with no module.
            auditLog.AuditUser(user, null, UserAuditCategory.AccountChange, description);
        }

        /// <summary>
        /// Log an audit entry for user installing the product.
        /// </summary>
        /// <param name="auditLog">The Log to write to.</param>
        /// <param name="user">User performing the install</param>
        /// <param name="description">The install description</param>
        public static void WriteInstall(this IAuditLog auditLog, string user, string description)
        {
            if (auditLog == null)
            {
                throw new ArgumentNullException(nameof(auditLog));
            }

            auditLog.AuditUser(user, null, UserAuditCategory.Installation, description);
        }

        /// <summary>
        /// Log an audit entry for user login to the website
        /// </summary>
        /// <param name="auditLog">The Log to write to.</param>
        /// <param name="user">The user logging onto the website</param>
        public static void WriteUserAuthenticationLogOn(this IAuditLog auditLog, string user)
        {
            if (auditLog == null)
            {
                throw new ArgumentNullException(nameof(auditLog));
            }

            // Log on and log off entries carry no module and no description. Only the user and the
            // category tell them apart.
            auditLog.AuditUser(user, null, UserAuditCategory.AuthenticationLogOn, null);
        }

        /// <summary>
        /// Log an audit entry for user logoff from the website
        /// </summary>
        /// <param name="auditLog">The Log to write to.</param>
        /// <param name="user">The user logging off the website</param>
        public static void WriteUserAuthenticationLogOff(this IAuditLog auditLog, string user)
        {
            if (auditLog == null)
            {
                throw new ArgumentNullException(nameof(auditLog));
            }

            auditLog.AuditUser(user, null, UserAuditCategory.AuthenticationLogOff, null);
        }

        /// <summary>
        /// Audit the execution of a scheduled task indicating whether it succeeded or failed and the
        /// audit type to use
        /// </summary>
        /// <param name="auditLog">The Log to write to.</param>
        /// <param name="module">The name the module.</param>
        /// <param name="eventDescription">The description of the event being logged.</param>
        /// <param name="success">Indicates if the scheduled event was successful.</param>
        public static void WriteScheduledEvent(this IAuditLog auditLog, string module,
            string eventDescription, bool success)
        {
            if (auditLog == null)
            {
                throw new ArgumentNullException(nameof(auditLog));
            }

            // Success or failure is recorded only through the category, so a viewer filters on the
            // category rather than on the description.
            var category = success ? SoftwareAuditCategory.ScheduledEventSucceeded : SoftwareAuditCategory.ScheduledEventFailed;

            // Scheduled events never attach state. Only WriteUnhandledException passes an object
            // as state.
            auditLog.AuditSoftware(module, category, eventDescription, null);
        }

        /// <summary>
        /// Audit the acknowledgement of an unhandled exception.
        /// </summary>
        /// <param name="auditLog">The Log to write to.</param>
        /// <param name="module">The name the module.</param>
        /// <param name="exception">The exception to unhandled exception data in the audit</param>
        /// <param name="description">The description of the event being logged.</param>
        public static void WriteUnhandledException(this IAuditLog auditLog, string module,
            Exception exception, string description)
        {
            if (auditLog == null)
            {
                throw new ArgumentNullException(nameof(auditLog));
            }

            // The exception travels as the untyped state argument of AuditSoftware, after the
            // description.
            auditLog.AuditSoftware(module, SoftwareAuditCategory.UnhandledException, description, exception);
        }
    }
}
