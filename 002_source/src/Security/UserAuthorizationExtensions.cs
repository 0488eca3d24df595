using System;
using System.Linq;

namespace Framework.Interfaces.Security
{
    /// <summary>
    /// Extension methods for the user authorization object
    /// </summary>
    public static class UserAuthorizationExtensions
    {
        /// <summary>
        /// Determines if the specified authorization is a administrator account.
        /// </summary>
        /// <param name="authorization">the <see cref="UserAuthorization"/> object to be evaluated.</param>
        /// <returns>true if the user is an administrator, otherwise false.</returns>
        public static bool IsAdministrator(this UserAuthorization authorization)
        {
            // The Roles getter never returns null, so in practice only a null authorization
            // reaches this branch.
            if (authorization == null || authorization.Roles == null)
            {
                return false;
            }

            // The role text is the enum member's name, matched case-sensitively. Renaming that
            // member changes which stored roles count as administrator.
            return authorization.Roles.Contains(Framework.Interfaces.DataSourceDrivers.DataSourceUserPrivilege.Administrator.ToString());
        }

        /// <summary>
        /// Determines if the specified authorization has the specified privilege.
        /// </summary>
        /// <param name="authorization">the <see cref="UserAuthorization"/> to evaluate.</param>
        /// <param name="privilege">the privilege to check</param>
        /// <returns>true if the user has the specified privilege, otherwise false.</returns>
        public static bool HasPrivilege(this UserAuthorization authorization, string privilege)
        {
            if (authorization == null || authorization.Privileges == null)
            {
                return false;
            }

            // The match is exact and case-sensitive. A null or unknown privilege just returns
            // false.
            return authorization.Privileges.Contains(privilege);
        }

        /// <summary>
        /// Determines if the specified authorization has any of the specified roles.
        /// </summary>
        /// <param name="authorization">the <see cref="UserAuthorization"/> to evaluate.</param>
        /// <param name="roles">at least one role to check</param>
        /// <returns>true if the user has at least one of the roles specified, otherwise false.</returns>
        public static bool HasRole(this UserAuthorization authorization, params string[] roles)
        {
            // An empty or null roles array gives false, never true.
            if (authorization == null || authorization.Roles == null || roles == null || roles.Length == 0)
            {
                return false;
            }

            // True when at least one requested role is held, using case-sensitive comparison.
            // Duplicates in either list do not matter.
            return roles.Intersect(authorization.Roles).Any();
        }

        /// <summary>
        /// Gets the display name for the specified authorization account.
        /// </summary>
        /// <param name="authorization">the <see cref="UserAuthorization"/> object</param>
        /// <returns>the username if available, otherwise the pme identity.</returns>
        public static string GetDisplayName(this UserAuthorization authorization)
        {
            if (authorization == null) throw new ArgumentNullException(nameof(authorization));

            // A user name that is null, empty or whitespace falls back to the PmeIdentity value.
            // Both paths read through PmeIdentity.
            if (!string.IsNullOrWhiteSpace(authorization.UserIdentity.UserName))
                return authorization.UserIdentity.UserName;
            else
                return authorization.UserIdentity.PmeIdentity.Value;
        }

        /// <summary>
        /// Gets the fully qualified name of the account 
        /// </summary>
        /// <param name="authorization">the <see cref="UserAuthorization"/> object</param>
        /// <returns>the fully qualified name</returns>
        public static string GetFullyQualifiedName(this UserAuthorization authorization)
        {
            if (authorization == null) throw new ArgumentNullException(nameof(authorization));

            // The null-conditional covers a missing UserIdentity as well as a missing PmeIdentity.
            // Both end up in the ArgumentException below.
            var identity = authorization.UserIdentity?.PmeIdentity;
            // The cast makes the comparison use the == operator chosen for PmeIdentity operands.
            if (identity == (PmeIdentity)null) throw new ArgumentException(@"The UserIdentity.PmeIdentity property must not be null", nameof(authorization));

            return identity.AuthenticationType == PmeIdentity.StandardAuthenticationType ||
                   identity.AuthenticationType == PmeIdentity.StandardGroupAuthenticationType
                ? identity.Name
                : $"{identity.AuthenticationProvider}\\{identity.Name}";
        }
    }
}
