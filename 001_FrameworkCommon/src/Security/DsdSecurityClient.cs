/*
 * Authenticates and authorizes users through a data source driver's IAuthenticationProvider, taken
 * from a ServiceFactory that is opened and disposed within each call. AuthenticateUser first waits
 * out a delay from a lockout manager, then validates the encrypted password and records the
 * outcome with that manager. GetUserAuthorization turns a stored data source user into a
 * UserAuthorization: its numeric level becomes a role list, and its group string becomes an
 * AccessLevel and then a DataSourceUserPrivilege. The roles are passed to the privilege reader,
 * and the finished identity is passed to the team service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using System.Security.Authentication;
using System.Threading;
using Framework.Common.ClientServices;
using Framework.Common.Factory;
using Framework.Interfaces.DataSourceDrivers;
using Framework.Interfaces.Security;
using Framework.Interfaces.Teams;
using Microsoft.Practices.ObjectBuilder2;
using SymmetricEncryption = ValreNex.Security.Cryptography.SymmetricEncryption;

namespace Framework.Common.Security
{
    [FactoryProductionTarget(typeof(ISecurityClient))]
    public class DsdSecurityClient : ISecurityClient
    {
        private const string LOCATION = "DsdSecurityClient";
        /// <summary>
        /// Static, so the failure history is shared by every instance of this class in the process.
        /// </summary>
        private static readonly UserLockoutManager LockOutManager = new UserLockoutManager();

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public string AuthenticateUser(string userName, SecureString password)
        {
            // The delay is taken before any credential check, so a user with recent failures is
            // slowed even when the password is now right, and the calling thread is blocked for
            // the whole delay.
            var delay = LockOutManager.GetLogOnDelay(userName);
            if (delay > TimeSpan.Zero)
                Thread.Sleep(delay);

            try
            {
                using (var serviceFactory = new ServiceFactory(LOCATION))
                {
                    var authenticationProvider = serviceFactory.ResolveService<IAuthenticationProvider>();
                    var response = authenticationProvider.ValidateDataSourceCredentials(
                        userName,
                        SymmetricEncryption.CryptoProvider.Encrypt(password, "Serialization"));

                    // A null response counts as a failed log on and is also returned to the caller
                    // as null; any non-null response clears the failure history for that user
                    // name.
                    if (response != null)
                        LockOutManager.ResetUserLogOn(userName);
                    else
                        LockOutManager.LogOnFailed(userName);

                    return response;
                }
            }
            catch (Exception e)
            {
                // Every exception from the provider or from recording the result is rethrown as
                // AuthenticationException, with the original as the inner exception.
                throw new AuthenticationException(string.Format(FrameworkCommonResources.ErrorAuthenticatingUser_1, userName), e);
            }
        }

        public UserAuthorization GetUserAuthorization(string pmeIdentityId)
        {
            var dataSourceUser = GetDataSourceUser(pmeIdentityId);
            // An unknown id yields null rather than an exception, so callers must check for it.
            if (dataSourceUser == null)
            {
                return null;
            }

            UserIdentity userIdentity;
            try
            {
                userIdentity = new UserIdentity(new PmeIdentity(dataSourceUser.UserName)) { IsAuthenticated = true };
            }
            catch (ArgumentException e)
            {
                throw new AuthenticationException(string.Format("The data source user information is not in a valid format: {0}", pmeIdentityId)
                    , e);
            }

            try
            {
                var roles = MapUserLevelToRole(dataSourceUser.UserLevel);
                var privileges = ObjectFactory.Resolve<IPrivilegeReader>().GetPrivileges(roles);
                // AccessLevel must be set before the next line, which derives UserPrivilege from
                // it, and both are set before GetTeams receives the identity.
                userIdentity.AccessLevel = MapUserLevelToAccessLevel(dataSourceUser.UserGroup);
                userIdentity.UserPrivilege = MapAccessLevelToUserPrivilege(userIdentity.AccessLevel);
                var teams = GetTeams(userIdentity);

                return new UserAuthorization { UserIdentity = userIdentity, Roles = roles, Privileges = privileges, Teams = teams };
            }
            catch (Exception e)
            {
                throw new AuthenticationException(string.Format(FrameworkCommonResources.ErrorRetrievingUserAuthentication_1, pmeIdentityId)
                    , e);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public IEnumerable<UserIdentity> GetUsers()
        {
            using (var serviceFactory = new ServiceFactory(LOCATION))
            {
                var authenticaitonProvider = serviceFactory.ResolveService<IAuthenticationProvider>();
                var users = new List<UserIdentity>();
                // Unlike GetUserAuthorization, each entry gets only its AccessLevel; no roles,
                // privileges or teams are looked up, and the lockout manager is not used.
                authenticaitonProvider.GetUsers().ForEach(u =>
                {
                    var userIdentity = new UserIdentity(u.UserName) 
                    { 
                        AccessLevel = MapUserLevelToAccessLevel(u.UserGroup) 
                    };
                    users.Add(userIdentity);
                });
                return users;
            }
        }

        private static DataSourceUser GetDataSourceUser(string userName)
        {
            using (var serviceFactory = new ServiceFactory(LOCATION))
            {
                var authenticationProvider = serviceFactory.ResolveService<IAuthenticationProvider>();
                return authenticationProvider.GetUser(userName);
            }
        }

        private static ICollection<string> MapUserLevelToRole(int level)
        {
            var roles = new List<string>();
            var names = Enum.GetNames(typeof (DataSourceUserPrivilege));
            // Enum.GetNames orders names by underlying value, and level N returns names[1] through
            // names[N], skipping the first; for example, level 2 gives names[1] and names[2].
            // Zero, negative levels and levels at or above the name count give an empty list.
            if (level > 0 && level < names.Length)
            {
                for (var index = 1; index <= level; index++)
                {
                    roles.Add(names[index]);
                }
            }
            return roles;
        }

        private static DataSourceUserPrivilege MapAccessLevelToUserPrivilege(AccessLevel accessLevel)
        {
            switch (accessLevel)
            {
                case AccessLevel.SystemSetup:
                return DataSourceUserPrivilege.All;

                case AccessLevel.Results:
                case AccessLevel.Operation:
                return DataSourceUserPrivilege.Component;

                case AccessLevel.Control:
                return DataSourceUserPrivilege.Control;

                case AccessLevel.View:
                return DataSourceUserPrivilege.View;

                case AccessLevel.Block:
                return DataSourceUserPrivilege.None;

                default:
                return DataSourceUserPrivilege.None;
            }
        }

        private static AccessLevel MapUserLevelToAccessLevel(string userGroup)
        {
            AccessLevel accessLevel;
            // Parsing ignores case, so "view" and "View" both give AccessLevel.View; a null, empty
            // or unmatched group gives Block.
            return Enum.TryParse(userGroup, true, out accessLevel) ? accessLevel : AccessLevel.Block;
        }

        private static ICollection<Team> GetTeams(UserIdentity userIdentity)
        {
            using (var teamService = ObjectFactory.Resolve<ITeamService>())
            {
                var teams = new System.Collections.ObjectModel.Collection<Team>();
                // ForEach enumerates the lazy Distinct result at once, so every team is copied
                // before the team service is disposed; duplicates are dropped by Team's equality.
                teamService.GetTeams(userIdentity).Distinct().ForEach(t => teams.Add(t));
                return teams;
            }
        }
    }
}
