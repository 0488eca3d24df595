using System;
using System.Security.Principal;
using Framework.Interfaces.DataSourceDrivers;

namespace Framework.Interfaces.Security
{
    /// <summary>
    /// Represents the <see cref="PmeIdentity"/> of a user.
    /// </summary>
    [Serializable]
    public class UserIdentity : IIdentity
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="UserIdentity"/> class.
        /// </summary>
        public UserIdentity()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="UserIdentity"/> class.
        /// </summary>
        /// <param name="pmeIdentity">A <see cref="PmeIdentity"/> object representing the identity of the user.</param>
        public UserIdentity(PmeIdentity pmeIdentity)
        {
            // The identity is stored without a null check. AuthenticationType, Name and UserName
            // all read through PmeIdentity, so they throw NullReferenceException while it is null,
            // as after the parameterless constructor.
            PmeIdentity = pmeIdentity;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="UserIdentity"/> class.
        /// </summary>
        /// <param name="pmeIdentityId">A pme identity string representing the identity of the user.</param>
        public UserIdentity(string pmeIdentityId)
        {
            // Parsing of the string form is left to the PmeIdentity constructor. IsAuthenticated
            // is not set by any constructor and starts false.
            PmeIdentity = new PmeIdentity(pmeIdentityId);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Describes the authentication type used to authenticate the user.  e.g. Windows, etc.  
        /// </summary>
        public string AuthenticationType { get { return PmeIdentity.AuthenticationType; } }

        /// <summary>
        /// Gets the response if the user was authenticated, otherwise false.
        /// </summary>
        public bool IsAuthenticated { get; set; }

        /// <summary>
        /// Gets the identitifier for this identity.
        /// </summary>
        public string Name { get { return PmeIdentity.Value; } }

        /// <summary>
        /// Gets the pme identity provided
        /// </summary>
        public PmeIdentity PmeIdentity { get; set; }

        /// <summary>
        /// Gets the user name provided.
        /// </summary>
        public string UserName { get { return PmeIdentity.Name; } }

        /// <summary>
        /// Gets the first name of the user.
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets the last name of the user.
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// Gets the privilege defined for the user.
        /// </summary>
        public DataSourceUserPrivilege UserPrivilege { get; set; }

        /// <summary>
        /// Gets an authorization access level for this user.
        /// </summary>
        public AccessLevel AccessLevel { get; set; }

        #endregion
    }
}
