using System.Collections.ObjectModel;

namespace Framework.Common.Security
{
    /// <summary>
    ///     IWebClientLicenseUserStore provides the interface definition for all implementations of the WebClientLicense User
    ///     Store
    /// </summary>
    public interface IWebClientLicenseUserStore
    {
        /// <summary>
        ///     GetLicenseStatus returns the LicenseUser Status for the supplied user
        ///     <param name="user">The user to retrieve the status for</param>
        ///     <returns>
        ///         a WebClientLicenseUser object clone for the supplied user if the user is in the data store or null if not
        ///         found.
        ///     </returns>
        /// </summary>
        WebClientLicenseUser GetLicenseStatus(string user);

        /// <summary>
        ///     GetLicenseStatuses returns a ReadOnlyCollection of WebClientLicenseUser clones for all licensed users in the data
        ///     store.
        ///     <returns>A ReadOnlyCollection of all of the WebClientLicenseUser objects in the data store</returns>
        /// </summary>
        ReadOnlyCollection<WebClientLicenseUser> GetLicenseStatuses();

        /// <summary>
        ///     Updates the license status for a given user.  If the user is not already in the license store they are added.
        /// </summary>
        /// <param name="user">the user name to update (case sensitive)</param>
        /// <param name="issued">the new license status for the user</param>
        /// <returns>true if the user license store selected changed data otherwise, false</returns>
        bool UpdateLicenseStatus(string user, bool issued);

        /// <summary>
        ///     Removes the license for a given user.
        /// </summary>
        /// <param name="user">the user name to remove (case sensitive)</param>
        /// <returns>true if the user existed and was removed, otherwise false</returns>
        bool RemoveLicense(string user);

        /// <summary>
        ///     RevokeLicenses revokes all issued licenses for the store with the exception of the supplied user.  The method will
        ///     remove any
        ///     licenses not issued in the store.
        /// </summary>
        /// <param name="exceptUser">All issued licenses for users in the store except this user will be removed from the store</param>
        void RevokeLicenses(string exceptUser);
    }
}
