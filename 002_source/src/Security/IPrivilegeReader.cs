/*
 * Returns privilege names for a collection of user roles. Overloads also take the user's teams,
 * either as Team objects or as Guid ids, and one of them can bypass a cache. A separate method
 * lists the team-based privileges.
 */
namespace Framework.Interfaces.Security
{
    using System;
    using System.Collections.Generic;

    using Framework.Interfaces.Teams;

    public interface IPrivilegeReader
    {
        ICollection<string> GetPrivileges(ICollection<string> userRoles);
        ICollection<string> GetPrivileges(ICollection<string> userRoles, ICollection<Team> teams);
        ICollection<string> GetPrivileges(ICollection<string> userRoles, ICollection<Guid> teamIds);
        ICollection<string> GetPrivileges(ICollection<string> userRoles, ICollection<Guid> teamIds, bool bypassCache);

        ICollection<string> GetTeamBasedPrivileges();
    }
}
