using System;
using Framework.Interfaces.Security;

namespace Framework.Common.ClientServices
{
    /// <summary>
    /// Factory for creating and managing Web Client Licenses.
    /// </summary>
    public static class WebClientLicenseFactory
    {
        /// <summary>
        /// Verifies license usage.
        /// </summary>
        /// <param name="userIdentity">The <see cref="UserIdentity" /> making the web request.
        /// </param>
        /// <returns>
        /// <see cref="WebClientLicenseStatus" />WebClientLicenseStatus first time used,
        /// in use and expired, or unused.
        /// </returns>
        public static WebClientLicenseStatus VerifyLicense(UserIdentity userIdentity)
        {
            // The lambda assigns on every successful call and CallService catches nothing, so this
            // initial value is never returned. It only satisfies definite assignment.
            var status = WebClientLicenseStatus.FirstTimeUse;
            CallService(client => status = client.VerifyLicense(userIdentity));
            return status;
        }

        /// <summary>
        /// Returns true when an user already has a license.  False indicates this is either
        /// their first time or last use was too long ago.
        /// </summary>
        /// <param name="userIdentity">The <see cref="UserIdentity" /> making the web request.
        /// </param>
        /// <returns></returns>
        public static WebClientLicenseStatus HasLicense(UserIdentity userIdentity)
        {
            var status = WebClientLicenseStatus.FirstTimeUse;
            CallService(client => status = client.HasLicense(userIdentity));
            return status;
        }

        /// <summary>
        /// Releases a license for a user so it can be used by the next user.
        /// </summary>
        /// <param name="userIdentity">The <see cref="UserIdentity" /> making the web request.
        /// </param>
        /// <returns>
        /// <see cref="WebClientLicenseStatus" />WebClientLicenseStatus FirstTimeUse,
        ///  InUseAndExpired, or NoLicenseReleased.
        /// </returns>
        public static WebClientLicenseStatus ReleaseLicense(UserIdentity userIdentity)
        {
            var status = WebClientLicenseStatus.FirstTimeUse;
            CallService(client => status = client.ReleaseLicense(userIdentity));
            return status;
        }

        /// <summary>
        /// Get number of licenses available..
        /// </summary>
        /// <returns>The number of licenses.</returns>
        public static LicenseCount GetNumberOfLicenses()
        {
            // As above, this placeholder is replaced on success, and any failure propagates as an
            // exception.
            var result = new LicenseCount(int.MinValue, 0);
            CallService(client => result = client.GetNumberOfLicenses());
            return result;
        }

        #region Worker Methods

        /// <summary>
        /// Executes the worker methods defined in <see cref="ServiceFactory"/> class.
        /// </summary>
        /// <param name="action">
        /// Anonymous delegate to perfom before returning a service.
        /// </param>
        private static void CallService(Action<IWebClientLicenseManager> action)
        {
            // A new factory is created for every call and disposed afterwards. The string is the
            // location handed to ServiceFactory.
            using (var factory = new ServiceFactory("Web Client License Factory"))
            {
                var client = factory.ResolveService<IWebClientLicenseManager>();
                // Runs inside the using, so the resolved client is used before its factory is
                // disposed. Callers must not keep the client.
                action(client);
            }
        }
        #endregion
    }
}
