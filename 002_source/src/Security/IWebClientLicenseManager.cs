namespace Framework.Interfaces.Security
{
    /// <summary>
    /// Interface that manages web client licenses.
    /// </summary>
    public interface IWebClientLicenseManager
    {
        /// <summary>
        /// Verify the requested license and reserves a license if available.
        /// If the users already has a license, no new license will be reserved.
        /// The license should be released by using ReleaseLicense when attempting
        /// to log off.
        /// </summary>
        /// <param name="userIdentity">User making the license request.</param>
        /// <returns>Status of the license granted.</returns>
        WebClientLicenseStatus VerifyLicense(UserIdentity userIdentity);

        /// <summary>
        /// Verify whether or not there is enough license for this user.
        /// </summary>
        /// <param name="userIdentity">User making the license request.</param>
        /// <returns>Status of the license granted.</returns>
        WebClientLicenseStatus HasLicense(UserIdentity userIdentity);

        /// <summary>
        /// Release a license for the user.
        /// </summary>
        /// <param name="userIdentity">User to release the license.</param>
        /// <returns>Status of the license released.</returns>
        WebClientLicenseStatus ReleaseLicense(UserIdentity userIdentity);

        /// <summary>
        /// Returns the number of licenses allowed and reserved.
        /// </summary>
        /// <returns>Number of licenses allowed and reserved.</returns>
        LicenseCount GetNumberOfLicenses();
    }
}
