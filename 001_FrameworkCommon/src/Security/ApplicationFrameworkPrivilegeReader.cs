/*
 * Works out a user's privileges from their roles and team memberships, using three maps that
 * LoadPrivileges fills from one stored procedure returning three result sets in order: role to
 * granted privileges, role to excluded privileges, and privilege to the teams allowed to use it.
 * Each public path takes the same lock, refreshes the maps when the five-second cache has lapsed,
 * and reads them before releasing the lock. A user gets the union of their roles' grants, minus
 * the union of their roles' exclusions, then narrowed by team. Setting the expiry to MinValue
 * makes the next load query the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Framework.Common.ClientServices;
using Framework.Common.DataAccess;
using Framework.Common.Exceptions;
using Framework.Common.Factory;
using Framework.Interfaces.Security;
using Framework.Interfaces.Teams;
using Microsoft.Practices.ObjectBuilder2;

namespace Framework.Common.Security
{
    /// <summary>
    /// With a Singleton lifetime the factory is asked for one shared instance, so the cached maps,
    /// lock and expiry serve every caller.
    /// </summary>
    [FactoryProductionTarget(typeof(IPrivilegeReader), Lifetime = FactoryTargetLifetime.Singleton)]
    public class ApplicationFrameworkPrivilegeReader : IPrivilegeReader
    {
        /// <summary>
        /// Role name to granted privilege names; InsertRolePrivilege keeps each list free of
        /// duplicates.
        /// </summary>
        private readonly Dictionary<String, List<String>> _rolePrivilege = new Dictionary<string, List<string>>();
        /// <summary>
        /// Same shape as the grant map; privileges listed here are removed from the result even
        /// when another of the user's roles grants them.
        /// </summary>
        private readonly Dictionary<String, List<String>> _rolePrivilegeExclusion = new Dictionary<string, List<string>>();
        /// <summary>
        /// Privilege name to team ids; any privilege that is a key here is team-restricted, and an
        /// empty list means only a global-team member or a caller with no team list gets it.
        /// </summary>
        private readonly Dictionary<String, List<Guid>> _teamPrivilege = new Dictionary<string, List<Guid>>();
        private readonly Object _lockPrivilegesLock = new Object();
        /// <summary>
        /// Starts at MinValue so the first call always loads.
        /// </summary>
        private DateTimeOffset _privilegesCacheExpiry = DateTimeOffset.MinValue;

        /// <summary>
        /// Gets a set of privileges a user has given the specified user roles.
        /// </summary>
        /// <param name="userRoles">A list of roles that the user has.</param>
        /// <returns>The privileges the user has.</returns>
        public ICollection<string> GetPrivileges(ICollection<string> userRoles)
        {
            // The cast picks the Guid overload; passing null teams skips team filtering entirely,
            // so every allowed privilege is returned.
            return GetPrivileges(userRoles, (ICollection<Guid>)null);
        }

        /// <summary>
        /// Gets a set of privileges a user has given the specified user roles and their team memberships.
        /// </summary>
        /// <param name="userRoles">A list of roles that the user has.</param>
        /// <param name="teams">The teams of which the user is a member, if any.</param>
        /// <returns>The privileges the user has.</returns>
        public ICollection<String> GetPrivileges(ICollection<String> userRoles, ICollection<Team> teams)
        {
            // Projects teams to ids, so a team list from this overload is always filtered unless
            // it contains the global team.
            return GetPrivileges(userRoles, teams.Select(t => t.Id).ToList());
        }

        /// <summary>
        /// Gets a set of privileges a user has given the specified user roles and their team memberships.
        /// </summary>
        /// <param name="userRoles">A list of roles that the user has.</param>
        /// <param name="teamIds">The teams of which the user is a member, if any.</param>
        /// <returns>The privileges the user has.</returns>
        public ICollection<String> GetPrivileges(ICollection<String> userRoles, ICollection<Guid> teamIds)
        {
            lock (_lockPrivilegesLock)
            {
                // The load and the read happen under one lock so another caller's reload, which
                // clears the maps, cannot run while they are read.
                LoadPrivileges();

                IEnumerable<String> privileges = GetAllPrivileges(userRoles, _rolePrivilege);
                IEnumerable<String> exclusions = GetAllPrivileges(userRoles, _rolePrivilegeExclusion);
                // Except yields distinct values, so grants repeated across roles collapse.
                // Example: role A grants X and Y, role B grants Y and Z and excludes Z; the
                // combined list X, Y, Y, Z minus Z gives X, Y.
                IEnumerable<String> allowedPrivileges = privileges.Except(exclusions);

                // ToList runs the lazy Except and filter inside the lock, before the maps can
                // change.
                return FilterPrivilegesByTeams(allowedPrivileges, teamIds).ToList();
            }
        }

        /// <summary>
        /// Gets a set of privileges a user has given the specified user roles and their team memberships.
        /// </summary>
        /// <param name="userRoles">A list of roles that the user has.</param>
        /// <param name="teamIds">The teams of which the user is a member, if any.</param>
        /// <param name="bypassCache">True to bypass the cache and query the database, false to use the cache </param>
        /// <returns>The privileges the user has.</returns>
        public ICollection<String> GetPrivileges(ICollection<String> userRoles, ICollection<Guid> teamIds, bool bypassCache)
        {
            // The expiry is reset before the lock is taken, so the LoadPrivileges call inside the
            // next overload reloads from the database.
            _privilegesCacheExpiry = DateTimeOffset.MinValue; 
            return GetPrivileges(userRoles, teamIds);
        }

        public ICollection<String> GetTeamBasedPrivileges()
        {
            // Always forces a reload before reading.
            _privilegesCacheExpiry = DateTimeOffset.MinValue;

            lock (_lockPrivilegesLock)
            {
                LoadPrivileges();

                // Returns every team-restricted privilege name, including ones whose team list is
                // empty.
                return _teamPrivilege.Keys.ToList();
            }
        }

        /// <summary>
        /// Unrestricted privileges pass through; restricted ones survive only if one of the user's
        /// teams is listed for them.
        /// </summary>
        private IEnumerable<String> FilterPrivilegesByTeams(IEnumerable<String> privileges, ICollection<Guid> teamIds)
        {
            // Return all of the privileges if the user is part
            // of the global team - they have access to everything.
            if (teamIds == null || teamIds.Contains(TeamResource.GlobalTeamId))
            {
                return privileges;
            }

            List<String> filteredPrivileges = new List<string>();
            // Privileges absent from the team map are not team-restricted and are kept as is.
            filteredPrivileges.AddRange(privileges.Where(p => !_teamPrivilege.ContainsKey(p)));

            ////Add the team privileges that the user has access to
            IEnumerable<String> teamRestrictedPrivileges = _teamPrivilege.Where(p => privileges.Contains(p.Key)).Where(p => p.Value.Any(v => teamIds.Contains(v))).Select(p => p.Key);
            // Example: allowed X and Y, team map Y to T1; a user in T2 gets X only, a user in T1
            // gets X and Y.
            filteredPrivileges.AddRange(teamRestrictedPrivileges);

            return filteredPrivileges;
        }

        /// <summary>
        /// Concatenates each role's list from the given map, keeping duplicates; roles missing from
        /// the map add nothing.
        /// </summary>
        private static IEnumerable<String> GetAllPrivileges(IEnumerable<String> roles, IDictionary<String, List<String>> rolePrivilegeMap)
        {
            if (roles == null)
            {
                throw new ArgumentNullException("roles");
            }

            if (rolePrivilegeMap == null)
            {
                throw new ArgumentNullException("rolePrivilegeMap");
            }

            // The capacity is the total of every list in the map. Example: role A has 3 entries
            // and role B has 2, so 5 slots are reserved.
            Int32 maxPrivilegeCount = 0;
            rolePrivilegeMap.ForEach(v => maxPrivilegeCount += v.Value.Count);

            List<String> allPrivileges = new List<String>(maxPrivilegeCount);

            foreach (String role in roles)
            {
                IEnumerable<String> rolePrivileges = GetRolePrivileges(role, rolePrivilegeMap);
                allPrivileges.AddRange(rolePrivileges);
            }

            return allPrivileges;
        }

        private static IEnumerable<String> GetRolePrivileges(String roleName, IDictionary<String, List<String>> rolePrivilegeMap)
        {
            List<String> privileges;

            // Unknown roles and null list entries both yield an empty list, so callers can always
            // enumerate the result.
            if (!rolePrivilegeMap.TryGetValue(roleName, out privileges))
            {
                return new List<String>();
            }

            return privileges ?? new List<String>(0);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void LoadPrivileges()
        {
            // The cache is reused only while it is unexpired and the grant map has entries; if the
            // database returns no role rows, every call queries again.
            if (_privilegesCacheExpiry > DateTimeOffset.Now && _rolePrivilege.Count > 0)
            {
                return;
            }

            try
            {
                Query query = new Query
                                {
                                    CommandText = "ApplicationFramework.GetRolePrivilege",
                                    StorageIdentifier = "ApplicationFramework"
                                };

                IQueryExecutor executor = ObjectFactory.Resolve<IQueryExecutor>();

                using (IDataReader reader = executor.GetDataReader(query))
                {
                    // The maps are cleared only after the query has returned a reader, so a
                    // failure to open it leaves the previous maps in place.
                    this._rolePrivilege.Clear();
                    this._rolePrivilegeExclusion.Clear();
                    this._teamPrivilege.Clear();

                    while (reader.Read())
                    {
                        InsertRolePrivilege(reader, this._rolePrivilege);
                    }

                    // The result sets must arrive as grants, exclusions, teams; a missing set
                    // throws, and the catch below logs and rethrows it.
                    if (!reader.NextResult())
                    {
                        throw new ModuleException("Missing result set for role privilege exclusions.");
                    }

                    while (reader.Read())
                    {
                        InsertRolePrivilege(reader, this._rolePrivilegeExclusion);
                    }

                    if (!reader.NextResult())
                    {
                        throw new ModuleException("Missing result set for team privileges.");
                    }

                    while (reader.Read())
                    {
                        InsertTeamPrivilege(reader, this._teamPrivilege);
                    }

                    // The expiry is set only after all three sets have been read.
                    _privilegesCacheExpiry = DateTimeOffset.Now.AddSeconds(5);
                }
            }
            catch (Exception exception)
            {
                using (LoggerClient logger = new LoggerClient("Framework.Common.Security"))
                {
                    logger.LogError(exception, null, "Could not retrieve privileges: {0}", exception.Message);
                }

                // Forcing expiry means the next call retries the load, whatever partial data the
                // maps now hold.
                _privilegesCacheExpiry = DateTimeOffset.MinValue;
                throw;
            }
        }

        private static void InsertRolePrivilege(IDataRecord reader, IDictionary<String, List<String>> rolePrivilegeMap)
        {
            int index = 0;
            // Column 0 holds the role name and column 1 the privilege name.
            string roleName = reader.GetString(index++);
            string privilegeName = reader.GetString(index);

            InsertRolePrivilege(rolePrivilegeMap, roleName, privilegeName);
        }

        private static void InsertTeamPrivilege(IDataRecord reader, IDictionary<String, List<Guid>> teamPrivilegeMap)
        {
            int index = 0;
            String privilegeName = reader.GetString(index++);
            // A null team column becomes Guid.Empty, which registers the privilege as
            // team-restricted without adding any team.
            Guid teamId = reader.IsDBNull(index) ? Guid.Empty : reader.GetGuid(index);

            InsertTeamPrivilege(teamPrivilegeMap, teamId, privilegeName);
        }

        private static void InsertRolePrivilege(IDictionary<String, List<String>> rolePrivilegeMap, String roleName, String privilegeName)
        {
            try
            {
                // Rows with an empty role or privilege name are skipped without error.
                if (String.IsNullOrEmpty(roleName) || String.IsNullOrEmpty(privilegeName))
                {
                    return;
                }

                List<String> privilegeList;

                if (rolePrivilegeMap.TryGetValue(roleName, out privilegeList))
                {
                    // A privilege already listed for the role is not added twice.
                    if (!privilegeList.Contains(privilegeName))
                    {
                        privilegeList.Add(privilegeName);
                    }
                }
                else
                {
                    privilegeList = new List<String>(200) {privilegeName};
                    rolePrivilegeMap.Add(roleName, privilegeList);
                }
            }
            catch (NullReferenceException ex)
            {
                using (LoggerClient logger = new LoggerClient("Framework.Common.Security"))
                {
                    logger.LogError(ex, null, String.Format("Failed to add privilegeName ({0}) to roleName ({1}): {2}", privilegeName ?? "<null>", roleName ?? "<null>", ex.Message));
                }

                // Logs with the offending names, then rethrows so LoadPrivileges also logs it and
                // resets the expiry.
                throw;
            }
            catch (ArgumentException ex)
            {
                using (LoggerClient logger = new LoggerClient("Framework.Common.Security"))
                {
                    logger.LogError(ex, null, String.Format("Failed to add privilegeName ({0}) to roleName ({1}): {2}", privilegeName ?? "<null>", roleName ?? "<null>", ex.Message));
                }

                throw;
            }
        }

        private static void InsertTeamPrivilege(IDictionary<String, List<Guid>> teamPrivilegeMap, Guid teamId, String privilegeName)
        {
            try
            {
                if (String.IsNullOrEmpty(privilegeName))
                {
                    return;
                }

                List<Guid> teamIdList;

                if (teamPrivilegeMap.TryGetValue(privilegeName, out teamIdList))
                {
                    // Guid.Empty is never stored, and a team already listed is not added twice.
                    if (!teamIdList.Contains(teamId) && teamId != Guid.Empty)
                    {
                        teamIdList.Add(teamId);
                    }
                }
                else
                {
                    teamIdList = new List<Guid>(200);
                    // The key is still added when the team is empty, which marks the privilege as
                    // team-restricted.
                    if(teamId != Guid.Empty) teamIdList.Add(teamId);
                    teamPrivilegeMap.Add(privilegeName, teamIdList);
                }
            }
            catch (NullReferenceException ex)
            {
                using (LoggerClient logger = new LoggerClient("Framework.Common.Security"))
                {
                    logger.LogError(ex, null, String.Format("Failed to add teamId ({0}) to privilegeName ({1}): {2}", teamId, privilegeName ?? "<null>", ex.Message));
                }

                throw;
            }
            catch (ArgumentException ex)
            {
                using (LoggerClient logger = new LoggerClient("Framework.Common.Security"))
                {
                    logger.LogError(ex, null, String.Format("Failed to add teamId ({0}) to privilegeName ({1}): {2}", teamId, privilegeName ?? "<null>", ex.Message));
                }

                throw;
            }
        }
    }
}
