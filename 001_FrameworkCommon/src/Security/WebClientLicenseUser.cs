using System;

namespace Framework.Common.Security
{
    /// <summary>
    /// Class for tracking user specific state for procuring web client licenses
    /// </summary>
    public class WebClientLicenseUser
    {
        /// <summary>
        /// Constructs the user state
        /// </summary>
        /// <param name="userId">The user id</param>
        public WebClientLicenseUser(string userId)
        {
            // Counts default to zero and dates to null until filled from the store.
            // GetLicenseStatuses fills only the dates, so its instances always report zero totals.
            UserId = userId;
        }

        /// <summary>
        /// Gets the user id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// Gets the total number of times a license has been registered to a user
        /// </summary>
        public int TotalRegistered { get; set; }

        /// <summary>
        /// Gets the total number of times a license has been issued to a user
        /// </summary>
        public int TotalIssued { get; set; }

        /// <summary>
        /// Gets the last date-time the license has been registered to this user
        /// </summary>
        public DateTime? DateRegistered { get; set; }

        /// <summary>
        /// Gets the last date-time the license has been issued to this user
        /// </summary>
        public DateTime? DateIssued { get; set; }
    }
}
