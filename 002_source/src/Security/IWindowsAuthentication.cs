/*
 * Handles Windows account work. It validates credentials held in a SecureString and resolves a
 * UserIdentity from a user name, a PmeIdentity or a WindowsIdentity. It checks whether a user or
 * group exists, searches users and groups in a domain with a wildcard, and follows group
 * membership from user to groups and from group to users. Because it extends IDisposable, callers
 * should dispose each instance when they are done with it. UpdateUserIdentityFromActiveDirectory
 * returns nothing, so any update must land on the UserIdentity passed in.
 */
namespace Framework.Interfaces.Security
{
    using System;
    using System.Collections.Generic;
    using System.Security;
    using System.Security.Principal;

    public interface IWindowsAuthentication : IDisposable
    {
        string DomainOrMachineName { get; }
        bool ValidateCredentials(string fullyQualifiedUserName, SecureString password);
        bool ValidateWindowsCredentials(string fullyQualifiedUserName, SecureString password);
        UserIdentity GetUserIdentityUsingAuthentication(string fullyQualifiedUserName, SecureString password);
        UserIdentity GetUserIdentity(string fullyQualifiedUserName);
        UserIdentity GetUserIdentity(PmeIdentity pmeIdentity);
        bool DoesWindowsUserExist(string pmeIdentityId);
        bool DoesWindowsGroupExist(string pmeIdentityId);
        IEnumerable<WindowsUserDetails> GetUsers(string domainName, string wildcardSearch);
        WindowsUserDetails GetUserDetails(string pmeIdentityId);
        WindowsGroupDetails GetGroupDetails(string pmeIdentityId);
        IEnumerable<WindowsGroupDetails> GetGroups(string domainName, string wildcardSearch);
        UserIdentity GetUserIdentity(WindowsIdentity windowsIdentity);

        PmeIdentity[] GetGroupsUserIsMemberOf(PmeIdentity pmeIdentity);

        UserIdentity[] GetGroupUserList(PmeIdentity pmeIdentity);

        string AuthenticationType { get; }
        string AuthenticationProvider { get; }
        void UpdateUserIdentityFromActiveDirectory(UserIdentity userIdentity);
        PmeIdentity GetFreshPmeIdentityFromActiveDirectory(PmeIdentity pmeIdentity);
    }
}
