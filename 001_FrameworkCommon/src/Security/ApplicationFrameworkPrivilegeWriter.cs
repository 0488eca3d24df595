/*
 * Records whether one team holds a named privilege by sending the privilege name, team id and
 * grant flag to the ApplicationFramework.SetTeamPrivilege command through an IQueryExecutor taken
 * from ObjectFactory, and reports the outcome as a bool. The factory attribute registers a single
 * shared instance as the IPrivilegeWriter. A SqlException is logged and turned into a false result
 * rather than thrown.
 */
using System;
using System.Data.SqlClient;
using Framework.Common.ClientServices;
using Framework.Common.DataAccess;
using Framework.Common.Factory;
using Framework.Interfaces.Security;

namespace Framework.Common.Security
{
    [FactoryProductionTarget(typeof(IPrivilegeWriter), Lifetime = FactoryTargetLifetime.Singleton)]
    public class ApplicationFrameworkPrivilegeWriter : IPrivilegeWriter
    {
        /// <summary>
        /// Associates the teams to the privilege.
        /// </summary>
        /// <param name="privilegeName">Name of the privilege.</param>
        /// <param name="teamId">The privilege team ids.</param>
        /// <param name="privilegeGranted">if set to <c>true </c> [the privilege is granted] else <c>false</c>[the privilege should be removed].</param>
        /// <returns><c>true</c>[operation successful] else <c>false</c> [operation failed].</returns>
        public bool AssociateTeamsToPrivilege(string privilegeName, Guid teamId, bool privilegeGranted)
        {
            // Only null is rejected here; an empty or unknown privilege name still reaches the
            // command.
            if (privilegeName == null)
            {
                throw new ArgumentNullException("privilegeName");
            }

            try
            {
                var query = new Query
                {
                    CommandText = "ApplicationFramework.SetTeamPrivilege",
                    StorageIdentifier = "ApplicationFramework"
                };
                query.Parameters.Add(QueryParameter.Create("@Privilege", privilegeName));
                query.Parameters.Add(QueryParameter.Create("@TeamId", teamId));
                query.Parameters.Add(QueryParameter.Create("@PrivilegeGranted", privilegeGranted));
                var queryExecutor = ObjectFactory.Resolve<IQueryExecutor>();
                // Success means the executor returned exactly 1; a result of 0 or more than 1
                // gives false, the same as a logged failure.
                return queryExecutor.Execute(query) == 1;
            }
            catch (SqlException e)
            {
                // Only SqlException is caught and logged; any other exception type passes to the
                // caller.
                using (var logger = new LoggerClient("Framework.Common.Security"))
                {
                    logger.LogError(e, null, string.Format(
                        "Could not update privilege ({0}) for the specified team ({1}). Error: {2}",
                        privilegeName, teamId, e.Message));
                }
            }
            return false;
        }
    }
}
