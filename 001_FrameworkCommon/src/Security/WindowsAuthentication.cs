/*
 * Authenticates Windows accounts and looks up local or Active Directory users and groups through
 * System.DirectoryServices.AccountManagement, turning them into UserIdentity and PmeIdentity
 * values that carry an application access level. Every operation picks a machine or a domain
 * PrincipalContext by comparing a domain or provider name with "localhost". Domain contexts share
 * the container and ContextOptions that the constructor reads from the product registry. Lookups
 * by id use the SID for machine accounts and the GUID for domain accounts. Access levels come from
 * the Security.GetWindowsTrustees query on the Metadata store, where the highest of the
 * direct-user level and the group-derived level wins, and they are then mapped to a
 * DataSourceUserPrivilege; a privilege of None turns the identity into null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Framework.Common.DataAccess;
using Framework.Common.Factory;
using Framework.Interfaces.DataSourceDrivers;
using Framework.Interfaces.Security;
using Microsoft.Practices.ObjectBuilder2;
using ValreNex.Configuration;

namespace Framework.Common.Security
{
	/// <summary>
	/// Implements IDisposable, but its only state is a disposed flag and the settings read at
	/// construction, so creating short-lived instances inside a using block, as the refresh methods
	/// below do, costs only the registry reads.
	/// </summary>
	public class WindowsAuthentication : IWindowsAuthentication, IDisposable
	{
		/// <summary>
		/// Registry value names read from the "Security" section of the product registry; each one
		/// overrides the default that the matching Get method computes.
		/// </summary>
		const string ContextTypeOverrideKey = "ContextType";
		const string ContainerOverrideKey = "TopLevelContainer";
		const string ContextOptionsOverrideKey = "ContextOptions";
		const string ValidateCredentialsContextOptionsOverrideKey = "ContextOptionsForValidateCredentials";
		const string UseSecureSocketLayerOverrideKey = "UseSecureSocketLayer";

		/// <summary>
		/// Computed once, when the type is first used. A null value is treated as "not in a
		/// domain": the context type and options fall back to machine-only defaults, and
		/// DomainOrMachineName becomes "localhost".
		/// </summary>
		static readonly string s_NameOfDomainOfCurrentMachine = WindowsAuthenticationUtilities.GetActiveDirectoryNameOfCurrentMachine();

		/// <summary>
		/// Sentinel domain or provider name. Any name equal to it, ignoring case, selects
		/// ContextType.Machine; every other name selects ContextType.Domain.
		/// </summary>
		public const string LocalhostName = "localhost";

		bool _disposed;

		/// <summary>
		/// Passed to every domain PrincipalContext this instance creates, so changing it after
		/// construction affects all later domain lookups; machine contexts ignore it.
		/// </summary>
		public ContextOptions ContextOptions { get; set; }
		public string DomainOrMachineName { get; }
		private string Container { get; set; }

		/// <summary>
		/// Settings are read once here, so a registry change is only seen by instances created
		/// after it.
		/// </summary>
		public WindowsAuthentication()
		{
			Container = GetContainer();
			ContextOptions = GetContextOptionsForPrincipalContext();
			DomainOrMachineName = GetDomainOrMachineName();
		}

		/// <summary>
		/// Succeeds only when the password is correct and the account also maps to a privilege
		/// other than None. Checking the password alone is ValidateWindowsCredentials.
		/// </summary>
		public bool ValidateCredentials(string fullyQualifiedUserName, System.Security.SecureString password)
		{
			return GetUserIdentityUsingAuthentication(fullyQualifiedUserName, password) != null;
		}

		/// <summary>
		/// Runs in this order: parse the name, choose the context, check the password, find the
		/// account by SAM name and then by UPN, reject locked or disabled accounts, and map the
		/// account to a UserIdentity. A null password throws, while a null or unparsable user name
		/// returns null, so the password is checked first.
		/// </summary>
		public UserIdentity GetUserIdentityUsingAuthentication(string fullyQualifiedUserName, System.Security.SecureString password)
		{
			if (password == null)
			{
				throw new ArgumentNullException(nameof(password));
			}

			if (fullyQualifiedUserName == null)
			{
				return null;
			}

			if (!WindowsAuthenticationUtilities.TryParseUserName(fullyQualifiedUserName, out string domainName, out string netbiosSamAccountName))
			{
				return null;
			}

			// domainName comes from the parsed user name, so "localhost\bob" goes to the local
			// account store and "CORP\bob" goes to the domain named CORP.
			ContextType contextType = GetContextTypeForDomain(domainName);

			try
			{
				using (var principalContext = contextType == ContextType.Machine
					? new PrincipalContext(ContextType.Machine, null)
					: new PrincipalContext(ContextType.Domain, domainName, Container, ContextOptions))
				{
					UserIdentity result = null;

					// ValidateWindowsCredentials opens its own PrincipalContext, so the password
					// check and the account lookup below use two separate contexts.
					if (ValidateWindowsCredentials(fullyQualifiedUserName, password))
					{
						UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, fullyQualifiedUserName);
						if (userPrincipal == null && contextType != ContextType.Machine)
						{
							userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.UserPrincipalName, fullyQualifiedUserName);
						}

						if (userPrincipal != null)
						{
							// A null Enabled counts as disabled, so only accounts that are
							// explicitly enabled and not locked out get through.
							bool userShouldBeRejected = userPrincipal.IsAccountLockedOut() || (!userPrincipal.Enabled.HasValue || !userPrincipal.Enabled.Value);
							if (userShouldBeRejected)
							{
								userPrincipal = null;
							}
						}

						// A null principal gives a null identity here.
						result = GetUserIdentity(userPrincipal);
					}

					if (result != null && result.UserPrivilege == DataSourceUserPrivilege.None)
					{
						result = null;
					}

					return result;
				}
			}
			catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
			{
				return null;
			}
			catch (PrincipalServerDownException)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns only the directory's yes or no for the password. It does not check the account's
		/// access level or enabled state beyond what the directory itself enforces.
		/// </summary>
		public bool ValidateWindowsCredentials(string fullyQualifiedUserName, System.Security.SecureString password)
		{
			// The user name is checked before the password, which is the reverse of
			// GetUserIdentityUsingAuthentication, so here a null user with a null password returns
			// false instead of throwing.
			if (fullyQualifiedUserName == null)
			{
				return false;
			}

			if (password == null)
			{
				throw new ArgumentNullException(nameof(password));
			}

			// The managed copy made here is passed to PrincipalContext.ValidateCredentials, which
			// accepts only a plain string.
			string unsecurePassword = ConvertToUnsecureString(password);

			if (!WindowsAuthenticationUtilities.TryParseUserName(fullyQualifiedUserName, out string domainName, out string netbiosSamAccountName))
			{
				return false;
			}

			ContextType contextType = GetContextTypeForDomain(domainName);

			try
			{
				using (var principalContext = contextType == ContextType.Machine
					? new PrincipalContext(ContextType.Machine, null)
					: new PrincipalContext(ContextType.Domain, domainName, Container, ContextOptions))
				{
					// Only the account part of the parsed name is sent, because the context
					// already targets the domain. The options come from
					// GetContextOptionsForValidateCredentials and not from the ContextOptions
					// property.
					return principalContext.ValidateCredentials(netbiosSamAccountName, unsecurePassword, GetContextOptionsForValidateCredentials());
				}
			}
			catch (PrincipalServerDownException)
			{
				return false;
			}
			catch (PrincipalOperationException)
			{
				return false;
			}
		}

		/// <summary>
		/// Expects a PmeIdentity id string whose authentication type is "windowsuser". Any other
		/// format or type returns false before the directory is contacted.
		/// </summary>
		public bool DoesWindowsUserExist(string pmeIdentityId)
		{
			if (!PmeIdentity.IsValidString(pmeIdentityId))
			{
				return false;
			}

			var pmeIdentity = new UserIdentity(pmeIdentityId);

			if (pmeIdentity.AuthenticationType != "windowsuser")
			{
				return false;
			}

			try
			{
				using (var principalContext = GetContextType(pmeIdentity.PmeIdentity) == ContextType.Machine
					? new PrincipalContext(ContextType.Machine, null)
					: new PrincipalContext(ContextType.Domain, pmeIdentity.PmeIdentity.AuthenticationProvider, Container, ContextOptions))
				{
					// Machine accounts are matched by SID and domain accounts by GUID, the same
					// ids that GetUserIdentity(UserPrincipal) stores.
					var foundUserPrincipal = GetContextType(pmeIdentity.PmeIdentity) == ContextType.Machine
						? UserPrincipal.FindByIdentity(principalContext, IdentityType.Sid, pmeIdentity.PmeIdentity.Id)
						: UserPrincipal.FindByIdentity(principalContext, IdentityType.Guid, pmeIdentity.PmeIdentity.Id);

					return foundUserPrincipal != null;
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// The group counterpart of DoesWindowsUserExist. It accepts only "windowsgroup" ids and
		/// matches by SID on the machine and by GUID in a domain.
		/// </summary>
		public bool DoesWindowsGroupExist(string pmeIdentityId)
		{
			if (!PmeIdentity.IsValidString(pmeIdentityId))
			{
				return false;
			}

			var pmeIdentity = new UserIdentity(pmeIdentityId);

			if (pmeIdentity.AuthenticationType != "windowsgroup")
			{
				return false;
			}

			ContextType contextType = GetContextType(pmeIdentity.PmeIdentity);

			try
			{
				using (var principalContext = contextType == ContextType.Machine
					? new PrincipalContext(ContextType.Machine, null)
					: new PrincipalContext(ContextType.Domain, pmeIdentity.PmeIdentity.AuthenticationProvider, Container, ContextOptions))
				{
					var foundGroupPrincipal = contextType == ContextType.Machine
						? GroupPrincipal.FindByIdentity(principalContext, IdentityType.Sid, pmeIdentity.PmeIdentity.Id)
						: GroupPrincipal.FindByIdentity(principalContext, IdentityType.Guid, pmeIdentity.PmeIdentity.Id);

					return foundGroupPrincipal != null;
				}
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// Looks an account up by name without checking a password. Unlike the authenticating
		/// overload, a name that cannot be parsed throws instead of returning null, and directory
		/// exceptions are not caught.
		/// </summary>
		public UserIdentity GetUserIdentity(string fullyQualifiedUserName)
		{
			if (fullyQualifiedUserName == null)
			{
				return null;
			}

			if (!WindowsAuthenticationUtilities.TryParseUserName(fullyQualifiedUserName, out string domainName, out string netbiosSamAccountName))
			{
				throw new ArgumentOutOfRangeException(nameof(fullyQualifiedUserName), fullyQualifiedUserName, "The userName was not in SAM or UPN format.");
			}

			ContextType contextType = GetContextTypeForDomain(domainName);

			using (var principalContext = contextType == ContextType.Machine
					? new PrincipalContext(ContextType.Machine, null)
					: new PrincipalContext(ContextType.Domain, domainName, Container, ContextOptions))
			{
				UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, fullyQualifiedUserName);
				if (userPrincipal == null && contextType != ContextType.Machine)
				{
					userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.UserPrincipalName, fullyQualifiedUserName);
				}
				
				var result = GetUserIdentity(userPrincipal);

				if (result != null && result.UserPrivilege == DataSourceUserPrivilege.None)
				{
					result = null;
				}

				return result;
			}
		}

		/// <summary>
		/// Resolves a stored identity back to a live account through its SID or GUID, then rebuilds
		/// the identity with a freshly computed access level. It returns null when the account is
		/// gone, inactive or without privilege.
		/// </summary>
		public UserIdentity GetUserIdentity(PmeIdentity pmeIdentity)
		{
			if ((object)pmeIdentity == null)
			{
				return null;
			}

			using (var principalContext = GetContextType(pmeIdentity) == ContextType.Machine
					? new PrincipalContext(ContextType.Machine, null)
					: new PrincipalContext(ContextType.Domain, pmeIdentity.AuthenticationProvider, Container, ContextOptions))
			{
				UserPrincipal userPrincipal = GetUserPrincipal(principalContext, pmeIdentity);
				var result = GetUserIdentity(userPrincipal);

				if (result != null && result.UserPrivilege == DataSourceUserPrivilege.None)
				{
					result = null;
				}

				return result;
			}
		}

		/// <summary>
		/// Blank or whitespace-only addresses are returned as null, so callers only need to check
		/// for null.
		/// </summary>
		public string GetUserEmailAddress(PmeIdentity pmeIdentity)
		{
			if (pmeIdentity == null)
			{
				return null;
			}

			using (var principalContext = GetContextType(pmeIdentity) == ContextType.Machine
					? new PrincipalContext(ContextType.Machine, null)
					: new PrincipalContext(ContextType.Domain, pmeIdentity.AuthenticationProvider, Container, ContextOptions))
			{
				UserPrincipal userPrincipal = GetUserPrincipal(principalContext, pmeIdentity);
				var result = userPrincipal?.EmailAddress;
				return string.IsNullOrWhiteSpace(result) ? null : result;
			}
		}

		/// <summary>
		/// A blank domain name means this machine's domain, or "localhost" when the machine has
		/// none. A null pattern means "*", which matches every account.
		/// </summary>
		public IEnumerable<WindowsUserDetails> GetUsers(string domainName, string wildcardSearch)
		{
			if (string.IsNullOrWhiteSpace(domainName))
			{
				domainName = WindowsAuthenticationUtilities.GetActiveDirectoryNameOfCurrentMachine() ?? LocalhostName;
			}

			if (wildcardSearch == null)
			{
				wildcardSearch = "*";
			}

			// Only the literal "localhost", ignoring case, searches local accounts; any other name
			// is treated as a domain.
			return !domainName.Equals(LocalhostName, StringComparison.InvariantCultureIgnoreCase)
				? GetActiveDirectoryUsers(domainName, wildcardSearch)
				: GetMachineUsers(wildcardSearch);
		}

		/// <summary>
		/// Takes a PmeIdentity id string. Local accounts cannot be fetched directly by the stored
		/// SID here, so every local user is enumerated and the first one whose SID string matches,
		/// ignoring case, is returned. Domain accounts are fetched directly by GUID. The result is
		/// null when nothing matches.
		/// </summary>
		public WindowsUserDetails GetUserDetails(string pmeIdentityId)
		{
			var pmeIdentity = new PmeIdentity(pmeIdentityId);

			WindowsUserDetails userDetails = null;

			if (GetContextType(pmeIdentity) == ContextType.Machine)
			{
				using (var principalContext = new PrincipalContext(GetContextType(pmeIdentity), null))
				using (var userPrincipal = new UserPrincipal(principalContext))
				using (var principalSearcher = new PrincipalSearcher(userPrincipal))
				{
					foreach (var principal in principalSearcher.FindAll())
					{
						// u.Sid.Value is the SID in string form, so it is compared with the stored
						// id as text, ignoring case.
						if (principal is UserPrincipal u && pmeIdentity.Id.Equals(u.Sid.Value, StringComparison.OrdinalIgnoreCase))
						{
							userDetails = GetWindowsUserDetails(u);
							break;
						}
					}
				}
			}
			else
			{
				using (var principalContext = new PrincipalContext(GetContextType(pmeIdentity), pmeIdentity.AuthenticationProvider, Container, ContextOptions))
				{
					userDetails = GetWindowsUserDetails(UserPrincipal.FindByIdentity(principalContext, IdentityType.Guid, pmeIdentity.Id));
				}
			}

			return userDetails;
		}

		/// <summary>
		/// Mirrors GetUserDetails for groups: a linear scan of the local groups by SID string, or a
		/// direct GUID lookup in the domain. The result is null when nothing is found.
		/// </summary>
		public WindowsGroupDetails GetGroupDetails(string pmeIdentityId)
		{
			var pmeIdentity = new PmeIdentity(pmeIdentityId);

			WindowsGroupDetails groupDetails = null;

			if (GetContextType(pmeIdentity) == ContextType.Machine)
			{
				using (var principalContext = new PrincipalContext(ContextType.Machine, null))
				using (var groupPrincipal = new GroupPrincipal(principalContext))
				using (var principalSearcher = new PrincipalSearcher(groupPrincipal))
				{
					foreach (var principal in principalSearcher.FindAll())
					{
						if (principal is GroupPrincipal g && pmeIdentity.Id.Equals(g.Sid.Value, StringComparison.OrdinalIgnoreCase))
						{
							groupDetails = GetWindowsGroupDetails(g);
							break;
						}
					}
				}
			}
			else
			{
				using (var principalContext = new PrincipalContext(ContextType.Domain, pmeIdentity.AuthenticationProvider, Container, ContextOptions))
				{
					GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity(principalContext, IdentityType.Guid, pmeIdentity.Id);
					groupDetails = groupPrincipal == null ? null : GetWindowsGroupDetails(groupPrincipal);
				}
			}

			return groupDetails;
		}

		/// <summary>
		/// Unlike GetUsers, a blank domain name here searches local groups and not the machine's
		/// domain.
		/// </summary>
		public IEnumerable<WindowsGroupDetails> GetGroups(string domainName, string wildcardSearch)
		{
			if (wildcardSearch == null)
			{
				wildcardSearch = "*";
			}

			return !string.IsNullOrWhiteSpace(domainName) && !domainName.Equals(LocalhostName, StringComparison.InvariantCultureIgnoreCase)
				? GetActiveDirectoryGroups(domainName, wildcardSearch)
				: GetMachineGroups(wildcardSearch);
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "See inline comment below")]
		public UserIdentity GetUserIdentity(WindowsIdentity windowsIdentity)
		{
			if (windowsIdentity == null)
			{
				return null;
			}

			if (!WindowsAuthenticationUtilities.TryParseUserName(windowsIdentity, out string domainName, out string netbiosSamAccountName))
			{
				return null;
			}

			UserIdentity result = null;

			try
			{
				ContextType contextType = GetContextTypeForDomain(domainName);

				using (var principalContext = contextType == ContextType.Machine
						? new PrincipalContext(ContextType.Machine, null)
						: new PrincipalContext(ContextType.Domain, domainName, Container, ContextOptions))
				{
					UserPrincipal userPrincipal = null;

					try
					{
						// When the token belongs to the account this process runs as,
						// UserPrincipal.Current is used directly and the directory search below is
						// skipped.
						if (UserPrincipal.Current.Sid.Equals(windowsIdentity.Owner))
						{
							userPrincipal = UserPrincipal.Current;
						}
					}
					catch (InvalidCastException)
					{
					}

					if (userPrincipal == null)
					{
						userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, windowsIdentity.Name);
					}

					if (userPrincipal == null && contextType != ContextType.Machine)
					{
						userPrincipal = UserPrincipal.FindByIdentity(principalContext, IdentityType.UserPrincipalName, windowsIdentity.Name);
					}

					result = GetUserIdentity(userPrincipal);

					if (result != null && result.UserPrivilege == DataSourceUserPrivilege.None)
					{
						result = null;
					}
				}
			}
			catch (UnauthorizedAccessException)
			{
				throw;
			}
			catch (Exception)
			{
				// Swallow if there is some other exception – will return null so we aren't an authenticated user.
			}

			return result;
		}

		/// <summary>
		/// The identity is looked up as a user even when its type is "windowsgroup". The result is
		/// null for a null identity, for other types, or when no such user exists, and otherwise an
		/// array that can be empty.
		/// </summary>
		public PmeIdentity[] GetGroupsUserIsMemberOf(PmeIdentity pmeIdentity)
		{
			if ((object)pmeIdentity == null)
			{
				return null;
			}

			if (pmeIdentity.AuthenticationType != "windowsuser" && pmeIdentity.AuthenticationType != "windowsgroup")
			{
				return null;
			}

			var contextType = GetContextType(pmeIdentity);

			using (var principalContext = contextType == ContextType.Machine
					? new PrincipalContext(ContextType.Machine, null)
					: new PrincipalContext(ContextType.Domain, pmeIdentity.AuthenticationProvider, Container, ContextOptions))
			{
				PmeIdentity[] results = null;

				UserPrincipal userPrincipal = contextType == ContextType.Machine
						? UserPrincipal.FindByIdentity(principalContext, IdentityType.Sid, pmeIdentity.Id)
						: UserPrincipal.FindByIdentity(principalContext, IdentityType.Guid, pmeIdentity.Id);

				if (userPrincipal != null)
				{
					// GetAuthorizationGroups includes nested groups. Only groups from the same
					// kind of store are kept, and domain groups need a GUID because that becomes
					// their id. Domain groups get the canonical name of their own context; local
					// groups get "localhost" and their SID.
					results = userPrincipal.GetAuthorizationGroups()
						.Where(g => g.ContextType == contextType && g is GroupPrincipal)
						.Where(g => contextType == ContextType.Machine || g.Guid != null)
						.Select(g => contextType != ContextType.Machine
						? new PmeIdentity("windowsgroup", WindowsAuthenticationUtilities.GetCanonicalNameForDomainName(g.Context?.Name), g.Guid.Value.ToString("D"), g.Name)
						: new PmeIdentity("windowsgroup", LocalhostName, g.Sid.Value, g.Name))
						.ToArray();
				}

				return results;
			}
		}

		/// <summary>
		/// Always returns an array and never null: it is empty for a null identity or a missing
		/// group, and otherwise holds the group's members with nested groups expanded, sorted by
		/// UserName.
		/// </summary>
		public UserIdentity[] GetGroupUserList(PmeIdentity pmeIdentity)
		{
			var resultUsers = new List<UserIdentity>();

			if ((object)pmeIdentity == null)
			{
				return resultUsers.ToArray();
			}

			// The provider name alone decides the context here, the same rule
			// GetContextType(PmeIdentity) uses.
			var contextType = GetContextTypeForDomain(pmeIdentity.AuthenticationProvider);

			using (var principalContext = contextType == ContextType.Machine
					? new PrincipalContext(ContextType.Machine, null)
					: new PrincipalContext(ContextType.Domain, pmeIdentity.AuthenticationProvider, Container, ContextOptions))
			using (var groupPrincipal = GroupPrincipal.FindByIdentity(principalContext, IdentityType.SamAccountName, pmeIdentity.Name) ??
				(contextType == ContextType.Machine ? null : GroupPrincipal.FindByIdentity(principalContext, IdentityType.UserPrincipalName, pmeIdentity.Name)))
			{
				if (groupPrincipal == null)
				{
					return resultUsers.ToArray();
				}

				foreach (var userPrincipal in groupPrincipal.GetMembers(recursive: true))
				{
					// Nested groups and computers are skipped, as is the built-in krbtgt account.
					// Members whose names cannot be parsed are dropped silently.
					if (userPrincipal is UserPrincipal u && u.Name != "krbtgt")
					{
						if (!WindowsAuthenticationUtilities.TryParseUserName(u, out string domainName, out string netbiosSamAccountName))
						{
							continue;
						}

						// The id follows the same rule as elsewhere: the GUID in "D" format when
						// there is one, otherwise the SID string.
						var userIdentity = new UserIdentity(new PmeIdentity(
							"windowsuser",
							WindowsAuthenticationUtilities.GetCanonicalNameForDomainName(domainName),
							u.Guid?.ToString("D") ?? u.Sid.Value,
							u.SamAccountName));

						resultUsers.Add(userIdentity);
					}
				}
			}

			return resultUsers.OrderBy(m => m.UserName).ToArray();
		}

		/// <summary>
		/// Refreshes a stored user in place. Only "windowsuser" identities are touched, and when
		/// the account is not found the object is left exactly as it was.
		/// </summary>
		public void UpdateUserIdentityFromActiveDirectory(UserIdentity userIdentity)
		{
			if ((object)userIdentity == null)
			{
				throw new System.ArgumentNullException(nameof(userIdentity));
			}

			// A new instance is used for the lookup, so the registry settings are read again and
			// this instance's ContextOptions are not used.
			using (var windowsAuthentication = new WindowsAuthentication())
			{
				if (userIdentity.PmeIdentity.AuthenticationType == "windowsuser")
				{
					var freshUser = windowsAuthentication.GetUserDetails(userIdentity.PmeIdentity.Value);

					if ((object)freshUser != null)
					{
						// The type, provider and id are kept, and only the name is replaced, with
						// the current SAM account name. A new PmeIdentity is assigned and the
						// existing object is not modified.
						userIdentity.PmeIdentity = new PmeIdentity()
						{
							AuthenticationType = userIdentity.PmeIdentity.AuthenticationType,
							AuthenticationProvider = userIdentity.PmeIdentity.AuthenticationProvider,
							Id = userIdentity.PmeIdentity.Id,
							Name = freshUser.ADName
						};

						userIdentity.FirstName = freshUser.GivenName;
						userIdentity.LastName = freshUser.Surname;
					}
				}
			}
		}

		/// <summary>
		/// Returns a copy with the current SAM account name for users or groups that are still
		/// found, and returns the same instance it was given in every other case, including unknown
		/// types.
		/// </summary>
		public PmeIdentity GetFreshPmeIdentityFromActiveDirectory(PmeIdentity pmeIdentity)
		{
			if ((object)pmeIdentity == null)
			{
				throw new System.ArgumentNullException(nameof(pmeIdentity));
			}

			PmeIdentity freshPmeIdentity = null;

			using (var windowsAuthentication = new WindowsAuthentication())
			{
				switch (pmeIdentity.AuthenticationType)
				{
					case "windowsuser":
						{
							var freshUserDetails = windowsAuthentication.GetUserDetails(pmeIdentity.Value);

							if ((object)freshUserDetails != null)
							{
								freshPmeIdentity = new PmeIdentity()
								{
									AuthenticationType = pmeIdentity.AuthenticationType,
									AuthenticationProvider = pmeIdentity.AuthenticationProvider,
									Id = pmeIdentity.Id,
									Name = freshUserDetails.ADName
								};
							}
						}

						break;

					case "windowsgroup":
						{
							var freshGroupDetails = windowsAuthentication.GetGroupDetails(pmeIdentity.Value);

							if ((object)freshGroupDetails != null)
							{
								freshPmeIdentity = new PmeIdentity()
								{
									AuthenticationType = pmeIdentity.AuthenticationType,
									AuthenticationProvider = pmeIdentity.AuthenticationProvider,
									Id = pmeIdentity.Id,
									Name = freshGroupDetails.ADName
								};
							}
						}

						break;
				}
			}

			return freshPmeIdentity ?? pmeIdentity;
		}

		/// <summary>
		/// WindowsIdentity.GetCurrent() is the identity of the calling thread or process, so a
		/// service account gets its own mapping. A name that cannot be parsed throws
		/// ArgumentOutOfRangeException from GetUserIdentity(string).
		/// </summary>
		public UserIdentity GetUserIdentityForCurrentUser()
		{
			return GetUserIdentity(WindowsIdentity.GetCurrent().Name);
		}

		public string AuthenticationType { get { return "windowsuser"; } }
		/// <summary>
		/// Derived from the static domain name on every read, so it always equals
		/// DomainOrMachineName.
		/// </summary>
		public string AuthenticationProvider { get { return GetDomainOrMachineName(); } }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We really want a fail-free way of checking the registry.")]
		public static bool UseSecureSocketLayer
		{
			// A new ProductRegistry is created on each read, and any failure reads as "no SSL".
			// The value is read once per context-option computation, not cached.
			get
			{
				try
				{
					return new ProductRegistry().GetRegistryValue("Security", UseSecureSocketLayerOverrideKey, false);
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Machine contexts are searched by SID and domain contexts by GUID, matching how ids are
		/// produced in GetUserIdentity(UserPrincipal).
		/// </summary>
		static UserPrincipal GetUserPrincipal(PrincipalContext principalContext, PmeIdentity pmeIdentity)
		{
			if ((object)pmeIdentity == null)
			{
				return null;
			}

			return GetContextType(pmeIdentity) == ContextType.Machine
				? UserPrincipal.FindByIdentity(principalContext, IdentityType.Sid, pmeIdentity.Id)
				: UserPrincipal.FindByIdentity(principalContext, IdentityType.Guid, pmeIdentity.Id);
		}

		/// <summary>
		/// Builds the application identity for a live account. Inactive accounts and accounts whose
		/// access level maps to DataSourceUserPrivilege.None give null, so the public callers can
		/// rely on any non-null result being authenticated and privileged.
		/// </summary>
		UserIdentity GetUserIdentity(UserPrincipal userPrincipal)
		{
			if (userPrincipal == null)
			{
				return null;
			}

			if (!IsUserValidAndActive(userPrincipal))
			{
				return null;
			}

			string domainName;
			string netbiosSamAccountName;
			string pmeId;
			// With Active Directory available, the SID is translated to an account name such as
			// "CORP\bob" and split into domain and account, and the domain is canonicalised.
			// Without it, every account is treated as local.
			if (WindowsAuthenticationUtilities.ActiveDirectoryAvailable)
			{
				if (!WindowsAuthenticationUtilities.TryParseUserName(userPrincipal.Sid.Translate(typeof(NTAccount)).ToString(), out domainName, out netbiosSamAccountName))
				{
					return null;
				}

				domainName = WindowsAuthenticationUtilities.GetCanonicalNameForDomainName(domainName);
			}
			else
			{
				domainName = LocalhostName;
				netbiosSamAccountName = userPrincipal.SamAccountName;
			}

			// The GUID in "D" format, for example 8-4-4-4-12 hex digits with hyphens, is
			// preferred; the SID string is used only when the account has no GUID.
			pmeId = userPrincipal.Guid?.ToString("D") ?? userPrincipal.Sid.Value;

			var result = new UserIdentity(new PmeIdentity(AuthenticationType, domainName, pmeId, netbiosSamAccountName))
			{
				IsAuthenticated = true,
				AccessLevel = GetAccessLevel(userPrincipal)
			};

			result.UserPrivilege = GetDataSourceUserPrivilege(result.AccessLevel);

			if (result.UserPrivilege == DataSourceUserPrivilege.None)
			{
				result = null;
			}

			return result;
		}

		/// <summary>
		/// Combines the level granted to the user's own trustee row with the level granted through
		/// the user's groups, and returns the higher one. The order is Administrator, Engineer,
		/// SeniorTechnician, Instructor, Technician, then None. For example, a direct level of
		/// Technician with an Engineer group gives Engineer.
		/// </summary>
		static AccessLevel GetAccessLevel(UserPrincipal user)
		{
			if (user == null)
			{
				return AccessLevel.None;
			}

			if (!WindowsAuthenticationUtilities.TryParseUserName(user, out string domainName, out string netbiosSamAccountName))
			{
				return AccessLevel.None;
			}

			// The domain part is passed as TryParseUserName returned it, without canonicalisation,
			// and the id is the GUID string or, when there is none, the SID string.
			AccessLevel user1 = GetWindowsUserAcessLevel(new PmeIdentity(
				"windowsuser",
				domainName,
				user.Guid?.ToString("D") ?? user.Sid?.Value,
				user.SamAccountName));

			// A direct Administrator needs no group lookup, which skips the directory group
			// enumeration and a second database query.
			if (user1 == AccessLevel.Administrator)
			{
				return user1;
			}

			AccessLevel user2 = GetIndirectAccessLevel(user);

			if (user1 == AccessLevel.Administrator || user2 == AccessLevel.Administrator)
			{
				return AccessLevel.Administrator;
			}

			if (user1 == AccessLevel.Engineer || user2 == AccessLevel.Engineer)
			{
				return AccessLevel.Engineer;
			}

			if (user1 == AccessLevel.SeniorTechnician || user2 == AccessLevel.SeniorTechnician)
			{
				return AccessLevel.SeniorTechnician;
			}

			if (user1 == AccessLevel.Instructor || user2 == AccessLevel.Instructor)
			{
				return AccessLevel.Instructor;
			}

			if (user1 == AccessLevel.Technician || user2 == AccessLevel.Technician)
			{
				return AccessLevel.Technician;
			}

			return AccessLevel.None;
		}

		/// <summary>
		/// Checks the levels from highest to lowest and returns at the first level where any
		/// configured group id equals one of the user's group ids under PmeIdentity.AreEqual. For
		/// example, a user who is in both a Technician group and an Instructor group returns
		/// Instructor.
		/// </summary>
		static AccessLevel GetIndirectAccessLevel(UserPrincipal user)
		{
			AccessLevel ret = AccessLevel.None;

			var userGroups = new HashSet<string>();
			foreach (string group in GetGroups(user))
			{
				userGroups.Add(group);
			}
			// Runs the group query on every call; nothing is cached between users.
			ReadOnlyDictionary<AccessLevel, HashSet<string>> accessLevels = GetWindowsUserGroupsByAcessLevel();

			foreach (var group in accessLevels[AccessLevel.Administrator])
			{
				userGroups.ForEach(g => { if (PmeIdentity.AreEqual(g, group)) { ret = AccessLevel.Administrator; } });
				if (ret != AccessLevel.None)
				{
					return ret;
				}
			}

			foreach (var group in accessLevels[AccessLevel.Engineer])
			{
				userGroups.ForEach(g => { if (PmeIdentity.AreEqual(g, group)) { ret = AccessLevel.Engineer; } });
				if (ret != AccessLevel.None)
				{
					return ret;
				}
			}

			foreach (var group in accessLevels[AccessLevel.SeniorTechnician])
			{
				userGroups.ForEach(g => { if (PmeIdentity.AreEqual(g, group)) { ret = AccessLevel.SeniorTechnician; } });
				if (ret != AccessLevel.None)
				{
					return ret;
				}
			}

			foreach (var group in accessLevels[AccessLevel.Instructor])
			{
				userGroups.ForEach(g => { if (PmeIdentity.AreEqual(g, group)) { ret = AccessLevel.Instructor; } });
				if (ret != AccessLevel.None)
				{
					return ret;
				}
			}

			foreach (var group in accessLevels[AccessLevel.Technician])
			{
				userGroups.ForEach(g => { if (PmeIdentity.AreEqual(g, group)) { ret = AccessLevel.Technician; } });
				if (ret != AccessLevel.None)
				{
					return ret;
				}
			}

			return AccessLevel.None;
		}

		/// <summary>
		/// Reads every Windows-user trustee row and returns the level of the first row whose Id
		/// equals this identity, compared through PmeIdentity.Equals. It returns None when no row
		/// matches.
		/// </summary>
		static AccessLevel GetWindowsUserAcessLevel(PmeIdentity pmeIdentity)
		{
			var query = new Query { StorageIdentifier = "Metadata", CommandText = "Security.GetWindowsTrustees" };
			query.Parameters.Add(QueryParameter.Create("@IncludeWindowsUsers", true));
			query.Parameters.Add(QueryParameter.Create("@IncludeWindowsGroups", false));

			IQueryExecutor queryExecutor = ObjectFactory.Resolve<IQueryExecutor>();

			using (var reader = queryExecutor.GetDataReader(query))
			{
				int idOrdinal = reader.GetOrdinal("Id");
				int roleOrdinal = reader.GetOrdinal("RoleId");

				while (reader.Read())
				{
					var id = reader.GetString(idOrdinal);
					if (pmeIdentity.Equals(id))
					{
						// Only the five non-Windows role values map to a level here; any other
						// role value, including the Windows-prefixed ones that RoleToAccessLevel
						// accepts, gives None.
						var role = (Role)reader.GetInt32(roleOrdinal);
						switch (role)
						{
							case Role.Administrator: return AccessLevel.Administrator;
							case Role.Engineer: return AccessLevel.Engineer;
							case Role.SeniorTechnician: return AccessLevel.SeniorTechnician;
							case Role.Instructor: return AccessLevel.Instructor;
							case Role.Technician: return AccessLevel.Technician;
							default: return AccessLevel.None;
						}
					}
				}
			}

			return AccessLevel.None;
		}

		/// <summary>
		/// Returns every Windows-group trustee id, grouped by access level. Each level, None
		/// included, has an entry created in advance, so indexing by any RoleToAccessLevel result
		/// cannot throw, and duplicate ids collapse in the sets.
		/// </summary>
		static ReadOnlyDictionary<AccessLevel, HashSet<string>> GetWindowsUserGroupsByAcessLevel()
		{
			var windowsGroupsByAccessLevel = new Dictionary<AccessLevel, HashSet<string>>
				{
					{ AccessLevel.Administrator, new HashSet<string>() },
					{ AccessLevel.Engineer, new HashSet<string>() },
					{ AccessLevel.SeniorTechnician, new HashSet<string>() },
					{ AccessLevel.Instructor, new HashSet<string>() },
					{ AccessLevel.Technician, new HashSet<string>() },
					{ AccessLevel.None, new HashSet<string>() },
				};

			var query = new Query { StorageIdentifier = "Metadata", CommandText = "Security.GetWindowsTrustees" };
			query.Parameters.Add(QueryParameter.Create("@IncludeWindowsUsers", false));
			query.Parameters.Add(QueryParameter.Create("@IncludeWindowsGroups", true));

			IQueryExecutor queryExecutor = ObjectFactory.Resolve<IQueryExecutor>();

			using (var reader = queryExecutor.GetDataReader(query))
			{
				int idOrdinal = reader.GetOrdinal("Id");
				int roleOrdinal = reader.GetOrdinal("RoleId");

				while (reader.Read())
				{
					var id = reader.GetString(idOrdinal);

					var accessLevel = RoleToAccessLevel(reader.GetInt32(roleOrdinal));

					windowsGroupsByAccessLevel[accessLevel].Add(id);
				}
			}

			return new ReadOnlyDictionary<AccessLevel, HashSet<string>>(windowsGroupsByAccessLevel);
		}

		/// <summary>
		/// The plain roles and their Windows-prefixed variants map to the same level, except
		/// SeniorTechnician, which has no Windows variant here. Unknown role ids map to None.
		/// </summary>
		static AccessLevel RoleToAccessLevel(int roleId)
		{
			switch ((Role)roleId)
			{
				case Role.Administrator:
				case Role.WindowsAdministrator:
					return AccessLevel.Administrator;
				case Role.Engineer:
				case Role.WindowsEngineer:
					return AccessLevel.Engineer;
				case Role.SeniorTechnician:
					return AccessLevel.SeniorTechnician;
				case Role.Instructor:
				case Role.WindowsInstructor:
					return AccessLevel.Instructor;
				case Role.Technician:
				case Role.WindowsTechnician:
					return AccessLevel.Technician;
				default:
					return AccessLevel.None;
			}
		}

		/// <summary>
		/// Engineer and SeniorTechnician share DataSourceUserPrivilege.Administrator. None and any
		/// unlisted level give DataSourceUserPrivilege.None, which the callers treat as "no
		/// access".
		/// </summary>
		static DataSourceUserPrivilege GetDataSourceUserPrivilege(AccessLevel accessLevel)
		{
			switch (accessLevel)
			{
				case AccessLevel.Administrator:
					return DataSourceUserPrivilege.SuperUser;

				case AccessLevel.Engineer:
				case AccessLevel.SeniorTechnician:
					return DataSourceUserPrivilege.Administrator;

				case AccessLevel.Instructor:
					return DataSourceUserPrivilege.Technician;

				case AccessLevel.Technician:
					return DataSourceUserPrivilege.CreateEditEvents;

				default:
					return DataSourceUserPrivilege.None;
			}
		}

		/// <summary>
		/// An unknown enabled state, where Enabled is null, counts as inactive.
		/// </summary>
		static bool IsUserValidAndActive(UserPrincipal user)
		{
			return user != null && user.Enabled.HasValue && user.Enabled.Value && !user.IsAccountLockedOut();
		}

		/// <summary>
		/// The password is copied into a native Unicode buffer, read into a managed string, and
		/// then zeroed and freed in the finally block, so the native copy is not left behind even
		/// when reading it throws.
		/// </summary>
		static string ConvertToUnsecureString(System.Security.SecureString secureString)
		{
			if (secureString == null)
			{
				return null;
			}

			IntPtr valuePointer = IntPtr.Zero;
			try
			{
				valuePointer = Marshal.SecureStringToGlobalAllocUnicode(secureString);
				return Marshal.PtrToStringUni(valuePointer);
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(valuePointer);
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "This is a private method, and it is up to the caller to dispose correctly.")]
		static System.Security.SecureString ConvertToSecureString(string insecureString)
		{
			if (insecureString == null)
			{
				return null;
			}

			var secureString = new System.Security.SecureString();
			foreach (var c in insecureString)
			{
				secureString.AppendChar(c);
			}

			secureString.MakeReadOnly();

			return secureString;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We really want a fail-free way of checking the registry.")]
		static ContextType GetContextType()
		{
			// Machines outside a domain default to Machine and domain members default to Domain. A
			// registry integer, when present, is cast straight to ContextType, and any failure
			// falls back to the default.
			var defaultValue = s_NameOfDomainOfCurrentMachine == null ? ContextType.Machine : ContextType.Domain;

			try
			{
				return (ContextType)new ProductRegistry().GetRegistryValue("Security", ContextTypeOverrideKey, (int)defaultValue);
			}
			catch
			{
				return defaultValue;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We really want a fail-free way of checking the registry.")]
		static ContextType GetContextType(PmeIdentity pmeIdentity)
		{
			// Only the provider name decides the context type, and a null provider throws
			// NullReferenceException.
			return !pmeIdentity.AuthenticationProvider.Equals(LocalhostName, StringComparison.InvariantCultureIgnoreCase)
				? ContextType.Domain
				: ContextType.Machine;
		}

		static ContextType GetContextTypeForDomain(string domainName)
		{
			// domainName must not be null. "LOCALHOST" counts as localhost because the comparison
			// ignores case.
			return !domainName.Equals(LocalhostName, StringComparison.InvariantCultureIgnoreCase)
				? ContextType.Domain
				: ContextType.Machine;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We really want a fail-free way of checking the registry.")]
		static string GetContainer()
		{
			try
			{
				// A missing, blank or unreadable value becomes null, which makes domain contexts
				// use the domain's default container.
				var container = new ProductRegistry().GetRegistryValue("Security", ContainerOverrideKey, (string)null);
				return string.IsNullOrWhiteSpace(container) ? null : container;
			}
			catch
			{
				return null;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We really want a fail-free way of checking the registry.")]
		static string GetDomainOrMachineName()
		{
			return s_NameOfDomainOfCurrentMachine ?? LocalhostName;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We really want a fail-free way of checking the registry.")]
		static ContextOptions GetContextOptionsForPrincipalContext()
		{
			// Domain members default to Negotiate, Signing and Sealing; other machines default to
			// Negotiate only, and SSL is added when the registry flag is set. A registry override
			// replaces the whole value instead of adding to it; for example, an override of
			// Negotiate drops signing and sealing.
			var defaultValue = s_NameOfDomainOfCurrentMachine == null ? ContextOptions.Negotiate : ContextOptions.Negotiate | ContextOptions.Signing | ContextOptions.Sealing;

			if (UseSecureSocketLayer)
			{
				defaultValue |= ContextOptions.SecureSocketLayer;
			}

			try
			{
				return (ContextOptions)new ProductRegistry().GetRegistryValue("Security", ContextOptionsOverrideKey, (int)defaultValue);
			}
			catch
			{
				return defaultValue;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We really want a fail-free way of checking the registry.")]
		static ContextOptions GetContextOptionsForValidateCredentials()
		{
			// Password checks default to Negotiate, plus SSL when it is enabled, and the registry
			// value can override this separately from the context options.
			var defaultValue = ContextOptions.Negotiate;

			if (UseSecureSocketLayer)
			{
				defaultValue |= ContextOptions.SecureSocketLayer;
			}

			try
			{
				return (ContextOptions)new ProductRegistry().GetRegistryValue("Security", ValidateCredentialsContextOptionsOverrideKey, (int)defaultValue);
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// Returns the ids of the groups the user belongs to directly, in PmeIdentity id-string
		/// form. The result is empty when the user name cannot be parsed.
		/// </summary>
		static IEnumerable<string> GetGroups(UserPrincipal userPrincipal)
		{
			var result = new List<string>();

			if (!WindowsAuthenticationUtilities.TryParseUserName(userPrincipal, out string domainName, out string netbiosSamAccountName))
			{
				return result;
			}

			var authorizationGroups = userPrincipal.GetGroups();
			try
			{
				foreach (var g in authorizationGroups)
				{
					// The group's GUID in "D" format is preferred, with its SID as the fallback.
					// Groups that yield neither are skipped.
					string sid = g?.Guid?.ToString("D") ?? g?.Sid.Value;
					if (!string.IsNullOrWhiteSpace(sid))
					{
						var id = PmeIdentity.CreatePmeIdentityId("windowsgroup", domainName, sid, g.SamAccountName);
						result.Add(id);
					}
				}
			}
			catch (NoMatchingPrincipalException)
			{
				result.Clear();
				foreach (var authorizationGroup in authorizationGroups)
				{
					try
					{
						string sid = authorizationGroup?.Guid?.ToString("D") ?? authorizationGroup?.Sid?.Value;
						if (!string.IsNullOrWhiteSpace(sid))
						{
							var id = PmeIdentity.CreatePmeIdentityId("windowsgroup", userPrincipal.Context?.Name ?? LocalhostName, sid, authorizationGroup.Name);
							result.Add(id);
						}
					}
					catch (NoMatchingPrincipalException)
					{
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns null for a null principal, which lets callers pass a FindByIdentity result
		/// straight in.
		/// </summary>
		static WindowsUserDetails GetWindowsUserDetails(UserPrincipal userPrincipal)
		{
			if (userPrincipal == null)
			{
				return null;
			}

			var result = new WindowsUserDetails()
			{
				Guid = userPrincipal.Guid,
				Sid = userPrincipal.Sid,

				GivenName = userPrincipal.GivenName,
				Surname = userPrincipal.Surname,
				EmailAddress = userPrincipal.EmailAddress,

				DisplayName = userPrincipal.DisplayName,

				ADName = userPrincipal.SamAccountName,
			};

			// The company attribute is read only when the principal is backed by a DirectoryEntry;
			// otherwise Company stays unset.
			if (userPrincipal.GetUnderlyingObjectType() == typeof(System.DirectoryServices.DirectoryEntry))
			{
				using (var directoryEntry = (System.DirectoryServices.DirectoryEntry)userPrincipal.GetUnderlyingObject())
				{
					if (directoryEntry.Properties["company"] != null)
					{
						result.Company = directoryEntry.Properties["company"]?.Value?.ToString();
					}
				}
			}

			return result;
		}

		static WindowsGroupDetails GetWindowsGroupDetails(GroupPrincipal groupPrincipal)
		{
			return new WindowsGroupDetails()
			{
				Guid = groupPrincipal.Guid,
				Sid = groupPrincipal.Sid,
				ADName = groupPrincipal.SamAccountName,
				Description = groupPrincipal.Description
			};
		}

		/// <summary>
		/// Query by example: the properties set on the template act as the search filter. Every
		/// matching user except krbtgt is converted to details.
		/// </summary>
		static List<WindowsUserDetails> FindUsersByQueryByExampleSearch(UserPrincipal userPrincipalToSearchFor)
		{
			var resultList = new List<WindowsUserDetails>();

			using (var principalSearcher = new PrincipalSearcher(userPrincipalToSearchFor))
			{
				foreach (var principal in principalSearcher.FindAll())
				{
					if (principal is UserPrincipal u && u.Name != "krbtgt")
					{
						var userDetails = GetWindowsUserDetails(u);
						if (userDetails != null)
						{
							resultList.Add(userDetails);
						}
					}
				}
			}

			return resultList;
		}

		/// <summary>
		/// The group version of the query-by-example search; it never returns null elements.
		/// </summary>
		static List<WindowsGroupDetails> FindGroupsByQueryByExampleSearch(GroupPrincipal groupPrincipalToSearchFor)
		{
			var resultList = new List<WindowsGroupDetails>();

			using (var principalSearcher = new PrincipalSearcher(groupPrincipalToSearchFor))
			{
				foreach (var principal in principalSearcher.FindAll())
				{
					if (principal is GroupPrincipal u)
					{
						var userDetails = GetWindowsGroupDetails(u);
						if (userDetails != null)
						{
							resultList.Add(userDetails);
						}
					}
				}
			}

			return resultList;
		}

		/// <summary>
		/// The local store is enumerated in full and filtered in memory instead of by query.
		/// </summary>
		static List<WindowsUserDetails> GetMachineUsers(string wildcardSearch)
		{
			var resultList = new List<WindowsUserDetails>();
			// The pattern becomes an anchored regular expression that ignores case: "*" becomes
			// ".*", so "adm*" becomes "^adm.*$" and matches "Administrator". Other characters are
			// used as regex syntax, not escaped.
			var regEx = new Regex("^" + wildcardSearch.Replace("*", ".*") + "$", RegexOptions.IgnoreCase);

			using (var pc = new PrincipalContext(ContextType.Machine, null))
			using (var up = new UserPrincipal(pc))
			using (var principalSearcher = new PrincipalSearcher(up))
			{
				foreach (var principal in principalSearcher.FindAll())
				{
					if (principal is UserPrincipal u && u.Name != "krbtgt")
					{
						if (regEx.IsMatch(u.SamAccountName ?? string.Empty))
						{
							var userDetails = GetWindowsUserDetails(u);
							if (userDetails != null)
							{
								resultList.Add(userDetails);
							}
						}
					}
				}
			}

			return resultList;
		}

		/// <summary>
		/// Runs one search by SAM account name and, for domains, a second by UPN, then merges the
		/// two lists keeping the first entry for each SID. A user found by both searches appears
		/// once.
		/// </summary>
		List<WindowsUserDetails> GetActiveDirectoryUsers(string domainName, string wildcardSearch)
		{
			var resultList = new List<WindowsUserDetails>();

			using (var principalContext = new PrincipalContext(ContextType.Domain, domainName, Container, ContextOptions))
			{
				var upByName = new List<WindowsUserDetails>();
				using (var up = new UserPrincipal(principalContext))
				{
					up.SamAccountName = wildcardSearch;
					upByName = FindUsersByQueryByExampleSearch(up);
				}

				var upByUpn = new List<WindowsUserDetails>();
				// For names routed here by GetUsers this is always Domain, because "localhost"
				// goes to GetMachineUsers.
				if (GetContextTypeForDomain(domainName) == ContextType.Domain)
				{
					using (var up = new UserPrincipal(principalContext))
					{
						up.UserPrincipalName = wildcardSearch;
						upByUpn = FindUsersByQueryByExampleSearch(up);
					}
				}

				foreach (var user in upByName.Union(upByUpn))
				{
					if (!resultList.Exists(u => u.Sid == user.Sid))
					{
						resultList.Add(user);
					}
				}
			}

			return resultList;
		}

		static List<WindowsGroupDetails> GetMachineGroups(string wildcardSearch)
		{
			var regEx = new Regex("^" + wildcardSearch.Replace("*", ".*") + "$", RegexOptions.IgnoreCase);

			var resultList = new List<WindowsGroupDetails>();

			using (var pc = new PrincipalContext(ContextType.Machine, null))
			using (var gp = new GroupPrincipal(pc))
			using (var principalSearcher = new PrincipalSearcher(gp))
			{
				foreach (var principal in principalSearcher.FindAll())
				{
					if (principal is GroupPrincipal u)
					{
						if (regEx.IsMatch(u.SamAccountName ?? string.Empty))
						{
							var userDetails = GetWindowsGroupDetails(u);
							if (userDetails != null)
							{
								resultList.Add(userDetails);
							}
						}
					}
				}
			}

			return resultList;
		}

		/// <summary>
		/// Unlike the user search, the UPN search here runs without a context-type check. The
		/// results are merged and de-duplicated by SID, in the same way as the user search.
		/// </summary>
		List<WindowsGroupDetails> GetActiveDirectoryGroups(string domainName, string wildcardSearch)
		{
			var resultList = new List<WindowsGroupDetails>();

			using (var principalContext = new PrincipalContext(ContextType.Domain, domainName, Container, ContextOptions))
			{
				List<WindowsGroupDetails> gpByName;
				using (var gp = new GroupPrincipal(principalContext))
				{
					gp.SamAccountName = wildcardSearch;
					gpByName = FindGroupsByQueryByExampleSearch(gp);
				}

				List<WindowsGroupDetails> gpByUpn;
				using (var gp = new GroupPrincipal(principalContext))
				{
					gp.UserPrincipalName = wildcardSearch;
					gpByUpn = FindGroupsByQueryByExampleSearch(gp);
				}

				foreach (var user in gpByName.Union(gpByUpn))
				{
					if (!resultList.Exists(u => u.Sid == user.Sid))
					{
						resultList.Add(user);
					}
				}
			}


			return resultList;
		}

		public void Dispose()
		{
			// Dispose of unmanaged resources.
			Dispose(true);

			// Suppress finalization.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases nothing: it only records that disposal happened, so repeated calls return
		/// early.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
			{
				return;
			}

			_disposed = true;
		}
	}
}
