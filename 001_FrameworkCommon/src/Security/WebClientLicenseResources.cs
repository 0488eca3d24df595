/*
 * Holds composite format strings for the messages that web client licensing logs; the numbers in
 * braces mark where each argument goes.
 */
namespace Framework.Common.Security
{
    /// <summary>
    /// The messages that web client licensing writes to the log.
    /// </summary>
    internal static class WebClientLicenseResources
    {
        internal const string DatabaseExecutionError = "Executing '{0}' failed: {1}";
        /// <summary>
        /// The user is argument {2} and the error is {1}, so the arguments are passed as statement,
        /// error, user, which differs from the order they appear in the text.
        /// </summary>
        internal const string DatabaseExecutionErrorWithUser = "Executing '{0}' for user '{2}' failed: {1}";
        internal const string DeniedLicense = "Denied a web client license to user '{0}': all {1} licenses are in use.";
        internal const string DeniedLicenseOnError = "Denied a web client license to user '{0}' because of an error.";
        internal const string IssuedLicense = "Issued a web client license to user '{0}'.";
        internal const string LicenseHonored = "User '{0}' already holds a web client license; the request is honored.";
        internal const string LicenseInaccessible = "No web client license could be obtained for user '{0}'.";
        internal const string LicenseProviderError = "The license provider failed: {0}";
        internal const string NoLicensesAvailable = "No web client licenses are available for user '{0}'.";
        /// <summary>
        /// Argument {0} is the user who keeps a license, {1} the new pool size and {2} the number
        /// of licenses issued.
        /// </summary>
        internal const string PoolContracted = "The web client license pool has contracted to {1} licenses with {2} issued; user '{0}' keeps a license and all others are revoked.";
        internal const string RemovedLicense = "Removed the web client license of user '{0}'.";
        internal const string RemovedLicenses = "Removed the web client licenses of all users but '{0}'.";
        /// <summary>
        /// Argument {0} is the supervisor, {1} the license count and {2} the number of licenses
        /// issued.
        /// </summary>
        internal const string SupervisorResetLicenses = "Supervisor '{0}' reset the web client licenses: {1} licenses with {2} issued.";
        internal const string UserAuthorizationError = "The authorization of user '{0}' could not be read: {1}";
    }
}
