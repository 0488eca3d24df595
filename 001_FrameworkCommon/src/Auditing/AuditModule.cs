/*
 * Binds one audit log to a settable module name, so callers can write audit entries without
 * passing the log or module each time. Each method forwards to the matching
 * AuditLogExtensionMethods call and reads Module when it is called, so changing Module affects
 * only later entries.
 */
using System;
using Framework.Interfaces.Diagnostic;

namespace Framework.Common.Auditing
{
    /// <summary>
    /// Implementation of a standard auditing component with a static 
    /// module name. 
    /// </summary>
    [LogCollector]
    public class AuditModule
    {
        /// <summary>
        /// Stays null until assigned, since the constructor sets only the log; entries written
        /// before that carry a null module.
        /// </summary>
        public string Module { get; set; }

        private IAuditLog AuditLog { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AuditModule"/> using the module name of null.
        /// </summary>
        /// <param name="auditLog">Log used to store the audit data.</param>
        public AuditModule(IAuditLog auditLog)
        {
            // Rejecting null here makes a missing log fail at construction rather than on the
            // first audit call.
            if (auditLog == null)
            {
                throw new ArgumentNullException(nameof(auditLog));
            }

            AuditLog = auditLog;
        }

        #region Audit Members

        public void WriteUploadArtifact(string user, string artifact)
        {
            AuditLogExtensionMethods.WriteUploadArtifact(AuditLog, user, Module, artifact);
        }

        public void WriteConfigurationChange(string user, string description)
        {
            AuditLogExtensionMethods.WriteConfigurationChange(AuditLog, user, Module, description);
        }

        public void WriteUserAccountChange(string user, string targetUser, string description)
        {
            AuditLogExtensionMethods.WriteUserAccountChange(AuditLog, user, targetUser, description);
        }

        /// <summary>
        /// Module is not forwarded here, nor for account changes, log-on or log-off: those
        /// extension methods always write a null module.
        /// </summary>
        public void WriteInstall(string user, string description)
        {
            AuditLogExtensionMethods.WriteInstall(AuditLog, user, description);
        }

        public void WriteUserAuthenticationLogOn(string user)
        {
            AuditLogExtensionMethods.WriteUserAuthenticationLogOn(AuditLog, user);
        }

        public void WriteUserAuthenticationLogOff(string user)
        {
            AuditLogExtensionMethods.WriteUserAuthenticationLogOff(AuditLog, user);
        }

        public void WriteScheduledEvent(string eventDescription, bool success)
        {
            AuditLogExtensionMethods.WriteScheduledEvent(AuditLog, Module, eventDescription, success);
        }

        public void WriteUnhandledException(Exception exception, string description)
        {
            AuditLogExtensionMethods.WriteUnhandledException(AuditLog, Module, exception, description);
        }

        #endregion
    }
}
