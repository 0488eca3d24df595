using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Framework.Common.ClientServices;
using Framework.Common.Factory;
using Framework.Interfaces.Security;

namespace Framework.Common.Security
{
    /// <summary>
    /// Class for managing web client licensing
    /// </summary>
    [FactoryProductionTarget(typeof(IWebClientLicenseManager))]
    public class WebClientLicenseManager : IWebClientLicenseManager
    {
        /// <summary>
        /// The web client license key
        /// </summary>
        private const string c_webClientLicenseKey = "IE7_Web_Client";

        /// <summary>
        /// The toggle for whether licensing is off for returning success, in production environment
        /// despite what the life of the web app is as defined in web.config
        /// </summary>
        private static bool s_licensingIsToggledOffForProduction = false;

        /// <summary>
        /// Mutex
        /// </summary>
        private static object s_lock = new object();

        /// <summary>
        /// The time the user table maintenance was last executed
        /// </summary>
        private static DateTime s_userTableRefreshedTime = DateTime.MinValue;

        /// <summary>
        /// A class which handles interfacing with the licensing store
        /// </summary>
        private IWebClientLicenseUserStore _licenseUserStore;

        /// <summary>
        /// Constructs an IWebClientLicenseManager instance
        /// </summary>
        public WebClientLicenseManager()
        {
            // Construct the internal license user store
            _licenseUserStore = new WebClientLicenseUserStore();
        }

        /// <summary>
        /// Constructs an IWebClientLicenseManager instance
        /// </summary>
        /// <param name="licenseUserStore">
        /// A class which handles interfacing with the licensing store
        /// </param>
        public WebClientLicenseManager(IWebClientLicenseUserStore licenseUserStore)
        {
            // Cache the mock license user store
            _licenseUserStore = licenseUserStore;
            // The flag is static, so constructing any instance with an injected store resets it
            // for every instance in the process.
            s_licensingIsToggledOffForProduction = false;
        }

        /// <summary>
        /// Verifies whether the specified user has a license to access the application
        /// </summary>
        /// <param name="userIdentity">The user identity</param>
        /// <returns>
        /// A value of WebClientLicenseStatus
        /// </returns>
        public WebClientLicenseStatus VerifyLicense(UserIdentity userIdentity)
        {
            // Check whether licensing has been turned off in production
            if (s_licensingIsToggledOffForProduction)
            {
                // This return comes before the null check, so while the flag is set even a null
                // user is reported as licensed.
                return WebClientLicenseStatus.Licensed;
            }

            // Check for a null user
            if (userIdentity == null)
            {
                return WebClientLicenseStatus.OperationFailed;
            }

            // Get the PME identity
            var identity = userIdentity.PmeIdentity.Value;

            // Synchronize
            WebClientLicenseStatus result;
            // The lock is static, so it serializes all instances and the background purge task.
            // Verify, store update and refresh scheduling run as one unit, so reservations and
            // store writes from concurrent requests do not interleave.
            lock (s_lock)
            {
                // Defines the first time the procure operation has been attempted
                var retrying = false;

                // Defines the case where at least one user registered but never
                // had a license issued was found
                var isUnlicensedUser = false;

                // Defines the case where at least one user with supervisor access having the
                // license was found
                var foundLicensedSupervisor = false;

                // Defines the total and remaining total licenses
                var licenseCount = new LicenseCount(Int32.MinValue, Int32.MinValue);

                // Attempt to verify a license, removing unauthorized users if necessary
                result = TryVerifyLicense(identity, retrying, licenseCount, ref isUnlicensedUser, ref foundLicensedSupervisor);

                // Update and issue the result
                result = UpdateUserStore(result, identity, userIdentity.AccessLevel, licenseCount, isUnlicensedUser, foundLicensedSupervisor);

                // Update the users in the table if necessary (asynchronously)
                LaunchUserRefreshTask();
            }

            return result;
        }

        /// <summary>
        /// Checks whether the specified user has a license to access the application
        /// </summary>
        /// <param name="userIdentity">The user identity</param>
        /// <returns>
        /// A value of WebClientLicenseStatus
        /// </returns>
        /// <remarks>
        /// This method does not issue a license
        /// </remarks>
        public WebClientLicenseStatus HasLicense(UserIdentity userIdentity)
        {
            // Check for a null user
            if (userIdentity == null)
            {
                return WebClientLicenseStatus.OperationFailed;
            }

            // Get the PME identity
            var identity = userIdentity.PmeIdentity.Value;

            // Synchronize
            lock (s_lock)
            {
                // Get the license status
                var userStatus = _licenseUserStore.GetLicenseStatus(identity);
                // A null status means the store query failed or returned no row, so no license
                // state can be inferred.
                if (userStatus == null)
                {
                    return WebClientLicenseStatus.LicenseUnavailable;
                }

                // Check for a license registration
                if (!userStatus.DateRegistered.HasValue)
                {
                    // Registration is checked before issue, so a row with an issue date but no
                    // registration date reports NotRegistered.
                    return WebClientLicenseStatus.NotRegistered;
                }

                // Check for a license issue
                if (!userStatus.DateIssued.HasValue)
                {
                    return WebClientLicenseStatus.Registered;
                }
            }

            return WebClientLicenseStatus.Licensed;
        }

        /// <summary>
        /// Releases the web client license for the user
        /// </summary>
        /// <param name="userIdentity">The user identity</param>
        /// <returns>
        /// The status of the release operation
        /// </returns>
        public WebClientLicenseStatus ReleaseLicense(UserIdentity userIdentity)
        {
            // Check for a null user
            if (userIdentity == null)
            {
                return WebClientLicenseStatus.OperationFailed;
            }

            // Synchronize
            lock (s_lock)
            {
                // Remove the license
                return _licenseUserStore.RemoveLicense(userIdentity.PmeIdentity.Value) ? WebClientLicenseStatus.Licensed : WebClientLicenseStatus.LicenseUnavailable;
            }
        }

        /// <summary>
        /// Gets the number of licenses
        /// </summary>
        /// <returns>
        /// A LicenseCount instance
        /// </returns>
        /// <remarks>
        /// This call is thread-safe
        /// </remarks>
        public LicenseCount GetNumberOfLicenses()
        {
            // Initialize
            var count = new LicenseCount(Int32.MinValue, 0);

            // Synchronize
            lock (s_lock)
            {
                // Get the user statuses
                var statuses = _licenseUserStore.GetLicenseStatuses();

                // Check whether the users in the store need cleanup
                var registeredUserCount = 0;
                var issuedUserCount = 0;

                // Count the users and their license states
                foreach (var licenseStatus in statuses)
                {
                    // Count the user if the license has been requested
                    if (licenseStatus.DateRegistered.HasValue)
                    {
                        registeredUserCount++;
                    }

                    // Count the user if the license has been issued
                    if (licenseStatus.DateIssued.HasValue)
                    {
                        issuedUserCount++;
                    }
                }

                // Check for the case where the users were removed from the sponsor's license
                if (registeredUserCount != issuedUserCount)
                {
                    // A mismatch means some registered users hold no issued license. Unauthorized
                    // users are then purged and the registered count is reduced by the number
                    // removed. The supervisor flag is not used here.
                    var supervisorFound = false;
                    registeredUserCount -= RemoveUnauthorizedUsers(statuses, ref supervisorFound);
                }

                // Reserve the licenses
                count.Total = ReserveLicenses(registeredUserCount, false, true);
                // ReserveLicenses runs in query mode here, so nothing is acquired. MinValue
                // (provider failure) and MaxValue pass through unchanged; otherwise Total 10 with
                // 7 registered gives Remaining 3.
                count.Remaining = ((count.Total == Int32.MinValue) || (count.Total == Int32.MaxValue)) ? count.Total : (count.Total - registeredUserCount);

                // Update the users in the table if necessary (asynchronously)
                LaunchUserRefreshTask();
            }

            return count;
        }

        /// <summary>
        /// Launches a task to refresh the user store
        /// </summary>
        private void LaunchUserRefreshTask()
        {
            // Do not proceed if the time is within the refresh window
            if (DateTime.UtcNow - s_userTableRefreshedTime < TimeSpan.FromMinutes(1.0))
            {
                // s_userTableRefreshedTime starts at DateTime.MinValue, so the first call always
                // launches a task. After that, launches are skipped until a minute has passed
                // since the last purge by any caller.
                return;
            }

            // Asynchronously check for unauthorized users to remove
            Task.Run(
                () =>
                {
                    // The task takes the same lock, so when launched from inside a locked caller
                    // it runs only after that caller releases it.
                    lock (s_lock)
                    {
                        // The supervisor flag is discarded; the purge runs only for its removals.
                        var foundSupervisor = false;
                        RemoveUnauthorizedUsers(null, ref foundSupervisor);
                    }
                });
        }

        /// <summary>
        /// Verifies whether the specified user has a license to access the application
        /// </summary>
        /// <param name="user">The user</param>
        /// <param name="retrying">True if the method has already failed once</param>
        /// <param name="licenseCount">A LicenseCount instance</param>
        /// <param name="isUnlicensedUser">
        /// Indicates whether the user was in the database but never had a license issued
        /// </param>
        /// <param name="foundLicensedSupervisor">
        /// Indicates whether a user with supervisor access having the license was found
        /// </param>
        /// <returns>
        /// A value of WebClientLicenseStatus
        /// </returns>
        private WebClientLicenseStatus TryVerifyLicense(string user, bool retrying, LicenseCount licenseCount, ref bool isUnlicensedUser, ref bool foundLicensedSupervisor)
        {
            // Get the status for the user
            var userStatus = _licenseUserStore.GetLicenseStatus(user);
            // A failed lookup leaves isUnlicensedUser false and licenseCount untouched.
            // UpdateUserStore then turns the LicenseUnavailable result into Licensed.
            if (userStatus == null)
            {
                return WebClientLicenseStatus.LicenseUnavailable;
            }

            // Initialize
            var result = WebClientLicenseStatus.Licensed;

            // Determine whether the license is still issued
            var desiredTotalLicenses = userStatus.TotalIssued;
            // The desired total is TotalIssued, plus one when this user has no issue date; for
            // example, 4 issued and a new user gives 5 wanted.
            if (!userStatus.DateIssued.HasValue)
            {
                // Account for the license that would be granted
                desiredTotalLicenses++;

                // Check whether this is the first time through so that
                // we can set the flag just once
                if (!retrying)
                {
                    // Only the first pass sets the flag; the retry rereads the status, which the
                    // purge may have changed.
                    isUnlicensedUser = true;
                }
            }

            // Acquire the licenses
            var totalLicenses = ReserveLicenses(desiredTotalLicenses, false, false);
            // MinValue (provider failure) and MaxValue pass through unchanged. Otherwise a pool of
            // 5 with 5 wanted leaves 0 and is licensed, while a pool of 4 leaves -1.
            var availableLicenses = ((totalLicenses == Int32.MinValue) || (totalLicenses == Int32.MaxValue)) ? totalLicenses : (totalLicenses - desiredTotalLicenses);
            // Written on every pass, so after a retry the caller sees the second pass's counts.
            licenseCount.Total = totalLicenses;
            licenseCount.Remaining = availableLicenses;

            // Check the result
            if (totalLicenses == Int32.MinValue)
            {
                // Failed
                result = WebClientLicenseStatus.LicenseUnavailable;
            }
            else if (availableLicenses < 0)
            {
                // Not enough licenses have been allocated
                if (totalLicenses == 0)
                {
                    // An empty pool fails at once, since a purge could not free anything.
                    result = WebClientLicenseStatus.Unlicensed;
                }
                else if (!retrying)
                {
                    // Remove unauthorized users and try again
                    if (RemoveUnauthorizedUsers(null, ref foundLicensedSupervisor) > 0)
                    {
                        // The retry passes true, so it never purges again and recursion stops at
                        // one level. It only runs when the purge removed at least one user.
                        result = TryVerifyLicense(user, true, licenseCount, ref isUnlicensedUser, ref foundLicensedSupervisor);
                    }
                    else
                    {
                        // Nothing was removed, so a retry would hit the same shortfall.
                        result = WebClientLicenseStatus.Registered;
                    }
                }
                else
                {
                    result = WebClientLicenseStatus.Registered;
                }
            }

            return result;
        }

        /// <summary>
        /// Removes unauthorized users
        /// </summary>
        /// <param name="statuses">
        /// The list of statuses for each user or null to be calculated for this method
        /// </param>
        /// <param name="foundLicensedSupervisor">
        /// Indicates, on output, that a user with supervisor access having the license was found
        /// </param>
        /// <returns>
        /// The number of users removed
        /// </returns>
        private int RemoveUnauthorizedUsers(IReadOnlyCollection<WebClientLicenseUser> statuses, ref bool foundLicensedSupervisor)
        {
            // Callers hold s_lock. The refresh time is stamped before the scan, so even a failed
            // scan postpones the next background purge by a minute.
            var removedCount = 0;

            // Update the last refresh time
            s_userTableRefreshedTime = DateTime.UtcNow;
            if (statuses == null)
            {
                statuses = _licenseUserStore.GetLicenseStatuses();
            }

            // Examine each user
            foreach (var licenseStatus in statuses)
            {
                // A null access level, from a lookup error other than ArgumentException, matches
                // neither branch, so the user is kept.
                var accessLevel = GetUserAccessLevel(licenseStatus.UserId);
                if (accessLevel == AccessLevel.None)
                {
                    // Remove the license
                    _licenseUserStore.RemoveLicense(licenseStatus.UserId);
                    // Counted whether or not RemoveLicense reports success.
                    removedCount++;
                }
                else if (accessLevel == AccessLevel.SupervisorGroup && licenseStatus.DateIssued.HasValue)
                {
                    // Found one...
                    foundLicensedSupervisor = true;
                }
            }

            return removedCount;
        }

        /// <summary>
        /// Reserves a number of web client licenses from the pool
        /// </summary>
        /// <param name="totalToReserve">
        /// Total number of web client licenses to acquire from the host
        /// </param>
        /// <param name="refresh">
        /// True to refresh the pool from the license server.
        /// The default is true.
        /// </param>
        /// <param name="queryAvailable">
        /// True to query for the number of free licenses without acquiring any licenses
        /// </param>
        /// <returns>
        /// The total number of web client licenses acquired from the host
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Design in progress")]
        private static int ReserveLicenses(int totalToReserve, bool refresh, bool queryAvailable)
        {
            // Any exception from the licensing client is logged and turned into Int32.MinValue,
            // which callers treat as failure; nothing escapes.
            try
            {
                return LicensingClient.ReserveLicenses(c_webClientLicenseKey, totalToReserve, refresh, queryAvailable);
            }
            catch (Exception exc)
            {
                LogError(WebClientLicenseResources.LicenseProviderError, exc.Message);
            }

            // Definition for the failure to obtain licenses
            return Int32.MinValue;
        }

        /// <summary>
        /// Gets the user access level for the user or null on error
        /// </summary>
        /// <param name="userIdentityId">The user identity id</param>
        /// <returns>
        /// The user access level or null on error
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Design in progress")]
        private static AccessLevel? GetUserAccessLevel(string userIdentityId)
        {
            try
            {
                var authorization = AuthorizationFactory.GetAuthorization(userIdentityId, false);
                // A missing authorization is treated as no access, which makes the user eligible
                // for removal.
                if (authorization == null)
                {
                    return AccessLevel.None;
                }

                return authorization.UserIdentity.AccessLevel;
            }
            catch (Exception exc)
            {
                LogError(WebClientLicenseResources.UserAuthorizationError, userIdentityId, exc.Message);
                // An ArgumentException is treated as no access, so the user is purged. Every other
                // failure returns null and keeps the user.
                if (exc is ArgumentException)
                {
                    return AccessLevel.None;
                }
            }

            return null;
        }

        /// <summary>
        /// Traces the message
        /// </summary>
        /// <param name="format">The format</param>
        /// <param name="args">The format arguments</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Design in progress")]
        private static void Trace(string format, params object[] args)
        {
            // Logging failures are swallowed so tracing can never fail a licensing call.
            try
            {
                using (var logger = new LoggerClient("Framework.Common.Security"))
                {
                    logger.LogInformation(new[] { "WebClientLicensing" }, format, args);
                }
            }
            catch
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// Logs the error
        /// </summary>
        /// <param name="format">The format</param>
        /// <param name="args">The format arguments</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Design in progress")]
        private static void LogError(string format, params object[] args)
        {
            // Swallowed for the same reason as in Trace.
            try
            {
                using (var logger = new LoggerClient("Framework.Common.Security"))
                {
                    logger.LogError((IEnumerable<string>)new[] { "WebClientLicensing" }, format, args);
                }
            }
            catch
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// Updates the user store
        /// </summary>
        /// <param name="result">The result</param>
        /// <param name="user">The user</param>
        /// <param name="userAccessLevel">The user's access level</param>
        /// <param name="licenseCount">A LicenseCount instance</param>
        /// <param name="isUnlicensedUser">Indicates whether the user is without a license</param>
        /// <param name="foundLicensedSupervisor">Indicates whether a licensed supervisor was found</param>
        /// <returns>
        /// The modified result
        /// </returns>
        private WebClientLicenseStatus UpdateUserStore(WebClientLicenseStatus result, string user, AccessLevel userAccessLevel, LicenseCount licenseCount, bool isUnlicensedUser, bool foundLicensedSupervisor)
        {
            // Update the user store
            switch (result)
            {
                // Only a newly issued user is written; an already issued user needs no store
                // change.
                case WebClientLicenseStatus.Licensed:

                    // Update the database if necessary
                    if (isUnlicensedUser)
                    {
                        Trace(WebClientLicenseResources.IssuedLicense, user);
                        _licenseUserStore.UpdateLicenseStatus(user, true);
                    }

                    break;

                // isUnlicensedUser is false both for an already issued user and when the store
                // lookup failed, so both are reported as Licensed here. Only a new user is denied
                // when the provider fails.
                case WebClientLicenseStatus.LicenseUnavailable:

                    // Check whether this was due to the user already being licensed
                    if (!isUnlicensedUser)
                    {
                        // Honor the request since the user already has the license
                        result = WebClientLicenseStatus.Licensed;
                        Trace(WebClientLicenseResources.LicenseHonored, user);
                    }
                    else
                    {
                        Trace(WebClientLicenseResources.LicenseInaccessible, user);
                    }

                    break;

                // Registered is only reached after a purge scan, so foundLicensedSupervisor
                // reflects the whole store.
                case WebClientLicenseStatus.Registered:

                    // Check whether this was due to reducing the number of licenses
                    if (!isUnlicensedUser)
                    {
                        // Total minus Remaining is the number wanted; for example, Total 3 and
                        // Remaining -2 give 5, and the log reports 4 held besides this user.
                        var licensed = licenseCount.Total - licenseCount.Remaining;
                        LogError(WebClientLicenseResources.PoolContracted, user, licenseCount.Total, licensed - 1);

                        // Honor the request since it is not due to the license having never been issued
                        result = WebClientLicenseStatus.Licensed;

                        // Revoke all licenses
                        _licenseUserStore.RevokeLicenses(user);

                        // Update the database if necessary
                        _licenseUserStore.UpdateLicenseStatus(user, true);
                    }
                    else if ((userAccessLevel == AccessLevel.SupervisorGroup) && !foundLicensedSupervisor)
                    {
                        // A supervisor is let in, revoking all other licenses, when no supervisor
                        // currently holds one. The logged count works as in the branch above.
                        var licensed = licenseCount.Total - licenseCount.Remaining;
                        LogError(WebClientLicenseResources.SupervisorResetLicenses, user, licenseCount.Total, licensed - 1);

                        // Honor the request since it is not due to the license having never been issued
                        result = WebClientLicenseStatus.Licensed;

                        // Revoke all licenses
                        _licenseUserStore.RevokeLicenses(user);

                        // Update the database if necessary
                        _licenseUserStore.UpdateLicenseStatus(user, true);
                    }
                    else
                    {
                        // Any other new user is denied and marked as not issued.
                        LogError(WebClientLicenseResources.DeniedLicense, user, licenseCount.Total);

                        // Ensure that the user is not associated with a license
                        _licenseUserStore.UpdateLicenseStatus(user, false);
                    }

                    break;

                case WebClientLicenseStatus.Unlicensed:

                    // Reached only when the pool total is zero.
                    LogError(WebClientLicenseResources.NoLicensesAvailable, user);

                    // Ensure that the user is not associated with a license
                    _licenseUserStore.UpdateLicenseStatus(user, false);

                    break;

                default:

                    LogError(WebClientLicenseResources.DeniedLicenseOnError, user);
                    break;
            }

            return result;
        }
    }
}
