/*
 * Reads and writes per-user web client license rows by running named stored procedures against the
 * "ApplicationFramework" storage, resolving an IQueryExecutor from ObjectFactory on every call. No
 * store method lets an exception escape: the two readers return null, RemoveLicense and
 * UpdateLicenseStatus return false, and RevokeLicenses only logs. Date columns pass through
 * GetDateTimeFromCell, which turns DBNull into null and DateTimeOffset into a UTC DateTime. Every
 * call is independent, with no state kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using Framework.Common.ClientServices;
using Framework.Common.DataAccess;
using Framework.Common.Factory;

namespace Framework.Common.Security
{
    /// <summary>
    /// A class for interfacing with the web client licensing database tables
    /// </summary>
    [ExcludeFromCodeCoverage]
    [FactoryProductionTarget(typeof(IWebClientLicenseUserStore))]
    public class WebClientLicenseUserStore : IWebClientLicenseUserStore
    {
        /// <summary>
        /// Gets the status for a user
        /// </summary>
        /// <param name="user">The user</param>
        /// <returns>
        /// A WebClientLicenseUser instance
        /// </returns>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Internally managed")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Internally managed")]
        public WebClientLicenseUser GetLicenseStatus(string user)
        {
            // The instance gets the user id exactly as passed, even when it is null. It is
            // returned only if the read below succeeds.
            var instance = new WebClientLicenseUser(user);
            var query = new Query
            {
                CommandText = "Security.GetWebClientLicenseStatus",
                StorageIdentifier = "ApplicationFramework"
            };

            try
            {
                // A null user is still sent as an explicit @UserIdentityId parameter, typed as a
                // string, so the procedure always receives the parameter.
                if (user == null)
                {
                    query.Parameters.Add(QueryParameter.CreateNullParameter("@UserIdentityId", DbType.String));
                }
                else
                {
                    query.Parameters.Add(QueryParameter.Create("@UserIdentityId", user));
                }

                using (var reader = ObjectFactory.Resolve<IQueryExecutor>().GetDataReader(query))
                {
                    // Only the first row is read. An empty result is turned into an exception so
                    // that the catch block logs it and returns null, the same outcome as a
                    // database failure.
                    if (!reader.Read())
                    {
                        throw new Exception("Expected a single record.");
                    }

                    // Columns are read by position: 0 holds the registration count, 1 the issue
                    // count, and 2 and 3 the registration and issue dates. GetInt32 throws on a
                    // DBNull count, which also ends in a null result.
                    instance.TotalRegistered = reader.GetInt32(0);
                    instance.TotalIssued = reader.GetInt32(1);
                    instance.DateRegistered = GetDateTimeFromCell(reader.GetValue(2));
                    instance.DateIssued = GetDateTimeFromCell(reader.GetValue(3));
                }
            }
            catch (Exception exc)
            {
                // Any failure yields null rather than a partly filled instance, so callers must
                // treat null as a failed lookup.
                LogError(WebClientLicenseResources.DatabaseExecutionErrorWithUser, query.CommandText, exc.Message, user);
                return null;
            }

            return instance;
        }

        /// <summary>
        /// Gets the license statuses for all known users
        /// </summary>
        /// <returns>
        /// A sorted list based on the registered time
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public ReadOnlyCollection<WebClientLicenseUser> GetLicenseStatuses()
        {
            var statuses = new List<WebClientLicenseUser>();
            var query = new Query
            {
                CommandText = "Security.GetWebClientLicenses",
                StorageIdentifier = "ApplicationFramework"
            };

            try
            {
                using (var tbl = ObjectFactory.Resolve<IQueryExecutor>().GetDataTable(query))
                {
                    using (var view = new DataView(tbl))
                    {
                        // Sorting by DateRegistered ascending puts the earliest registrations
                        // first in the returned list.
                        view.Sort = "DateRegistered ASC";

                        foreach (DataRowView row in view)
                        {
                            // Column 4 holds the user id, and a DBNull there makes the cast throw.
                            // Only the dates are copied, so TotalRegistered and TotalIssued stay 0
                            // in every entry of this list.
                            var instance = new WebClientLicenseUser((string)row[4])
                            {
                                DateRegistered = GetDateTimeFromCell(row[2]),
                                DateIssued = GetDateTimeFromCell(row[3])
                            };
                            statuses.Add(instance);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogError(WebClientLicenseResources.DatabaseExecutionError, query.CommandText, exc.Message);
                // A failure partway through discards the rows gathered so far and returns null
                // instead of a partial list.
                return null;
            }

            return statuses.AsReadOnly();
        }

        /// <summary>
        /// Removes the license for a user
        /// </summary>
        /// <param name="user">The user</param>
        /// <returns>
        /// True if the success; otherwise false
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Design in progress")]
        public bool RemoveLicense(string user)
        {
            var query = new Query
            {
                CommandText = "Security.RemoveWebClientLicense",
                StorageIdentifier = "ApplicationFramework"
            };

            try
            {
                query.Parameters.Add(QueryParameter.Create("@UserIdentityId", user));
                // Success does not depend on a row being affected. For example, removing a user
                // with no license row affects 0 rows, skips the trace and still returns true. Only
                // an exception gives false.
                if (ObjectFactory.Resolve<IQueryExecutor>().Execute(query) > 0)
                {
                    Trace(WebClientLicenseResources.RemovedLicense, user);
                }
            }
            catch (Exception exc)
            {
                LogError(WebClientLicenseResources.DatabaseExecutionErrorWithUser, query.CommandText, exc.Message, user);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Revokes the licenses for all users who are not the requesting user
        /// </summary>
        /// <param name="exceptUser">The user to exclude from revocation</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Exception message is used only for tracing")]
        public void RevokeLicenses(string exceptUser)
        {
            var query = new Query
            {
                CommandText = "Security.RevokeWebClientLicenses",
                StorageIdentifier = "ApplicationFramework"
            };

            try
            {
                // Every other user's license is revoked by the procedure. The named user is passed
                // so that they keep theirs.
                query.Parameters.Add(QueryParameter.Create("@ExceptUserIdentityId", exceptUser));
                if (ObjectFactory.Resolve<IQueryExecutor>().Execute(query) > 0)
                {
                    Trace(WebClientLicenseResources.RemovedLicenses, exceptUser);
                }
            }
            catch (Exception exc)
            {
                // Failures are only logged. Having no return value, the caller cannot tell whether
                // revocation happened.
                LogError(WebClientLicenseResources.DatabaseExecutionErrorWithUser, query.CommandText, exc.Message, exceptUser);
            }
        }

        /// <summary>
        /// Updates the license status for a user
        /// </summary>
        /// <param name="user">The user</param>
        /// <param name="issued">True if a license has been issued; otherwise false</param>
        /// <returns>
        /// True on success; otherwise false
        /// </returns>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Internally managed")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Internally managed")]
        public bool UpdateLicenseStatus(string user, bool issued)
        {
            var query = new Query
            {
                CommandText = "Security.UpdateWebClientLicense",
                StorageIdentifier = "ApplicationFramework"
            };

            try
            {
                query.Parameters.Add(QueryParameter.Create("@UserIdentityId", user));
                query.Parameters.Add(QueryParameter.Create("@Issued", issued));
                // Exactly one row must change. Both 0 rows (no record for the user) and 2 or more
                // rows are turned into an exception, so the method logs the error and returns
                // false.
                if (ObjectFactory.Resolve<IQueryExecutor>().Execute(query) != 1)
                {
                    throw new Exception("Expected one row to be updated.");
                }
            }
            catch (Exception exc)
            {
                LogError(WebClientLicenseResources.DatabaseExecutionErrorWithUser, query.CommandText, exc.Message, user);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Traces the message
        /// </summary>
        /// <param name="format">The format</param>
        /// <param name="args">The format arguments</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Design in progress")]
        private static void Trace(string format, params object[] args)
        {
            try
            {
                // Each message opens and disposes its own LoggerClient. Any logging failure is
                // swallowed, so tracing cannot fail a store operation.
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
            try
            {
                // Like Trace, this swallows every logging error, so LogError can be called safely
                // from inside the catch blocks above.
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
        /// Gets a date-time from a cell value
        /// </summary>
        /// <param name="cellValue">The cell value</param>
        /// <returns>
        /// The date-time or null if the value was not a date-time
        /// </returns>
        private static DateTime? GetDateTimeFromCell(object cellValue)
        {
            // Null and DBNull both mean the date was never set, which HasValue checks elsewhere
            // read as not registered or not issued.
            if (cellValue == null)
            {
                return null;
            }

            if (cellValue is DBNull)
            {
                return null;
            }

            if (cellValue is DateTimeOffset)
            {
                // An offset value is normalized to UTC. For example, 10:00 at +02:00 becomes 08:00
                // with a Utc kind.
                return ((DateTimeOffset)cellValue).UtcDateTime;
            }

            // A boxed DateTime is returned as is. Any other type, such as a string, yields null
            // rather than an exception.
            return cellValue as DateTime?;
        }
    }
}
