/*
 * Grants or denies one named privilege for one team and reports the outcome as a bool.
 */
namespace Framework.Interfaces.Security
{
    using System;

    public interface IPrivilegeWriter
    {
        bool AssociateTeamsToPrivilege(string privilegeName, Guid teamId, bool privilegeGranted);
    }
}
