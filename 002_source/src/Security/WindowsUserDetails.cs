using System;
using System.Security.Principal;

namespace Framework.Interfaces.Security
{
    /// <summary>
    /// Represents windows user account details
    /// </summary>
    public class WindowsUserDetails
    {
        /// <summary>
        /// Gets or sets the unique id of the user
        /// </summary>
        public Guid? Guid { get; set; }

        /// <summary>
        /// Gets or sets the security identifier of the user
        /// </summary>
        public SecurityIdentifier Sid { get; set; }

        /// <summary>
        /// Gets or sets the windows name of the user
        /// </summary>
        public string ADName { get; set; }

        /// <summary>
        /// Gets or sets the given name of the user.
        /// </summary>
        public string GivenName { get; set; }

        /// <summary>
        /// Gets or sets the surname of the user.
        /// </summary>
        public string Surname { get; set; }

        /// <summary>
        /// Gets or sets the display name of the user.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the email address of the user.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        /// Gets or sets the company of the user.
        /// </summary>
        public string Company { get; set; }
    }
}
