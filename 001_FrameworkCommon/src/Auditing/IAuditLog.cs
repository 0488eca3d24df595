namespace Framework.Common.Auditing
{
    /// <summary>
    /// Defines the contract for the audit trail.
    /// </summary>
    public interface IAuditLog
    {
        /// <summary>
        /// Audits the specified user action.
        /// </summary>
        /// <param name="user">The name of the user making the change.</param>
        /// <param name="applicationModule">The name of the software module where the
        /// user action occurred.</param>
        /// <param name="category">A string categorizing the audit entry.</param>
        /// <param name="description">The description of the change.</param>
        void AuditUser(string user, string applicationModule, string category, string description);

        /// <summary>
        /// Audits the specified software action.
        /// </summary>
        /// <param name="applicationModule">The name of the software module where the
        /// change occurred.</param>
        /// <param name="category">A string categorizing the audit entry.</param>
        /// <param name="description">The description of the change.</param>
        /// <param name="state">Optional state data. Generally an exception.</param>
        void AuditSoftware(string applicationModule, string category, string description, object state);
    }
}
