using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Framework.Common.ClientServices;

namespace Framework.Common.Security
{
	public static class WindowsAuthenticationUtilities
	{
		/// <summary>
		/// The first access triggers the domain lookup; later accesses reuse its cached result.
		/// </summary>
		public static bool ActiveDirectoryAvailable { get { return GetActiveDirectoryNameOfCurrentMachine() != null; } }

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "It makes sense to assume local mode if can't contact AD for any reason.")]
		public static string GetActiveDirectoryNameOfCurrentMachine()
		{
			lock (s_ActiveDirectoryNameOfCurrentMachineLock)
			{
				// Once set, the cached value is returned even when it is null, so the lookup runs
				// at most once for the life of the process.
				if (s_ActiveDirectoryNameOfCurrentMachineSet)
				{
					return s_ActiveDirectoryNameOfCurrentMachine;
				}

				try
				{
					s_ActiveDirectoryNameOfCurrentMachine = Domain.GetComputerDomain().Name;
				}
				catch (ActiveDirectoryObjectNotFoundException)
				{
					//No active directory? Running in Local mode.
					s_ActiveDirectoryNameOfCurrentMachine = null;
				}
				catch (ActiveDirectoryServerDownException)
				{
					//No access to active directory? Assuming local mode.
					s_ActiveDirectoryNameOfCurrentMachine = null;
				}
				catch (System.Exception e)
				{
					// The name keeps its current value (null on the first lookup) and is still
					// marked as set below, so there is no retry.
					LogError("Unexpected exception occurred when trying to get the current AD domain, assuming local mode. " + e.Message);
				}
				s_ActiveDirectoryNameOfCurrentMachineSet = true;
				return s_ActiveDirectoryNameOfCurrentMachine;
			}
		}

		public static string GetLocalNameOfCurrentMachine()
		{
			return System.Environment.MachineName;
		}

		public static string[] GetDomains()
		{
			// This check is outside the lock, and GetAllAvailableDomains checks again under it.
			// Without a directory, s_Domains stays null and each call builds a new one-element
			// array.
			if (s_Domains == null)
			{
				s_Domains = GetAllAvailableDomains().ToArray();
			}
			return s_Domains;
		}

		public static string GetCanonicalNameForDomainName(string domainName)
		{
			// Null, empty or whitespace input is returned unchanged.
			if (string.IsNullOrWhiteSpace(domainName))
			{
				return domainName;
			}

			// These three short-circuits return before the cache is consulted, so "localhost" and
			// the machine's own name never become cache keys.
			if (!ActiveDirectoryAvailable)
				return "localhost";

			if (domainName.Equals("localhost", System.StringComparison.InvariantCultureIgnoreCase))
			{
				return "localhost";
			}

			if (domainName.Equals(GetLocalNameOfCurrentMachine(), System.StringComparison.InvariantCultureIgnoreCase))
			{
				return "localhost";
			}

			// Upper-casing makes "Corp" and "CORP" share one cache entry, whose value is whatever
			// the first lookup stored.
			string upperCasedDomainName = domainName.ToUpperInvariant();

			lock (s_CanonicalNameLookupLock)
			{
				if (s_CanonicalNameLookup.ContainsKey(upperCasedDomainName))
				{
					return s_CanonicalNameLookup[upperCasedDomainName];
				}
				try
				{
					if (ActiveDirectoryAvailable)
					{
						try
						{
							using (var domain = Domain.GetDomain(new DirectoryContext(DirectoryContextType.Domain, upperCasedDomainName)))
							{
								// An empty directory name returns the input as given, without
								// caching it.
								if (string.IsNullOrWhiteSpace(domain.Name))
								{
									//This works for localhost.
									return domainName;
								}
								if (!s_CanonicalNameLookup.ContainsKey(upperCasedDomainName))
								{
									s_CanonicalNameLookup.Add(upperCasedDomainName, domain.Name);
								}
							}
						}
						catch (ActiveDirectoryObjectNotFoundException)
						{
							// A domain the directory cannot find is cached as its own canonical
							// name, so later calls skip the lookup.
							s_CanonicalNameLookup.Add(upperCasedDomainName, domainName);
						}
					}
					else
					{
						if (!s_CanonicalNameLookup.ContainsKey(upperCasedDomainName))
						{
							s_CanonicalNameLookup.Add(upperCasedDomainName, domainName);
						}
					}
					return s_CanonicalNameLookup[upperCasedDomainName];
				}
				//This can happen with local mode or for sandbox. It's explicitly handled when talking to DomainContext.GetDomain. 
				//It's not handled when talking to Domain.GetDomain but regardless, there is no work that can be done. We're in a semi "local" mode at this point.
				catch (DirectoryServicesCOMException ex)
				{
					// COM failures are not cached, so the next call for this domain tries the
					// directory again.
					LogError(string.Format("Failed to look up canonical name of domain {0}. Message: {1}", domainName, ex.Message));
					return domainName;
				}
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
		public static bool TryParseUserName(Principal principal, out string domainName, out string userName)
		{
			domainName = null;
			userName = null;
			if (principal == null)
			{
				return false;
			}

			//The SID is a reliable way to extract the domain even for "local" administrators. Domains can be disabled or unavailable and even if they are those users are reliably in the local domain. 
			if (!TryParseUserName(principal.Sid.Translate(typeof(NTAccount)).ToString(), out domainName, out userName))
			{
				return false;
			}

			domainName = GetCanonicalNameForDomainName(domainName);
			//We prefer looking up the UserName via the principal SamAccount. The original user name isn't resilient to unknown domain formats such as ldap strings.
			userName = principal.SamAccountName;
			return true;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
		public static bool TryParseUserName(ClaimsIdentity claimsIdentity, out string domainName, out string userName)
		{
			domainName = null;
			userName = null;
			// A backslash is required, so a name in "user@domain" form alone is rejected here even
			// though the string overload accepts it.
			if (claimsIdentity == null || string.IsNullOrWhiteSpace(claimsIdentity.Name) || !claimsIdentity.Name.Contains(@"\"))
			{
				return false;
			}
			return TryParseUserName(claimsIdentity.Name, out domainName, out userName);

		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
		public static bool TryParseUserName(string domainAndUserName, out string domainName, out string userName)
		{
			domainName = null;
			userName = null;
			if (domainAndUserName == null)
			{
				return false;
			}
			var splitBySlash = domainAndUserName.Split('\\');
			var splitByAt = domainAndUserName.Split('@');
			if (splitBySlash.Length != 2 && splitByAt.Length != 2)
			{
				return false;
			}
			if (splitBySlash.Length == 2)
			{
				domainName = splitBySlash[0];
				userName = splitBySlash[1];
			}
			else
			{
				domainName = splitByAt[1];
				userName = splitByAt[0];
			}
			// Both outs are reset so a caller never sees a half-filled result, e.g. "\bob" yields
			// an empty domain and returns false.
			if (string.IsNullOrWhiteSpace(domainName) || string.IsNullOrWhiteSpace(userName))
			{
				domainName = null;
				userName = null;
				return false;
			}
			domainName = GetCanonicalNameForDomainName(domainName);
			return true;
		}

		private static IEnumerable<string> GetAllAvailableDomains()
		{
			List<string> domainNames = new List<string>();
			// Rechecked under the lock so concurrent first callers build the list only once.
			lock (s_DomainsLock)
			{
				if (s_Domains != null)
				{
					return s_Domains;
				}
				if (!ActiveDirectoryAvailable)
				{
					// This fallback is not stored in s_Domains.
					return new[] { "localhost" };
				}
				try
				{
					// We always add the computer domain.
					domainNames.Add(GetActiveDirectoryNameOfCurrentMachine());
					// The machine domain comes first, then forest domains not already listed, then
					// "localhost": a machine in B within forest A, B gives B, A, localhost.
					using (var forest = Forest.GetCurrentForest())
					{
						foreach (Domain domain in forest.Domains)
						{
							if (!domainNames.Contains(domain.Name))
							{
								domainNames.Add(domain.Name);
							}
						}
						//We always add localhost. If the local domain is actually a trusted domain, adding localhost doesn't hurt anything anyway. 
						domainNames.Add("localhost");
						s_Domains = domainNames.ToArray();
					}
				}
				catch (ActiveDirectoryOperationException e)
				{
					LogError("An exception occurred when trying to get the list of AD domains: {0}", e.Message);
					// The failure is logged and rethrown; s_Domains stays null, so the next call
					// tries again.
					throw;
				}
			}
			// Holds the same names as s_Domains when the forest lookup succeeded.
			return domainNames;
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We never want logging to impede the exception.")]
		private static void LogError(string format, params object[] args)
		{
			// Any exception from creating or using the logger is swallowed so logging never
			// replaces the error being reported.
			try
			{
				using (LoggerClient client = new LoggerClient("Framework.Common.Security"))
				{
					client.LogError(new List<string> { "WindowsAuthenticationUtilities" }, format, args);
				}
			}
			catch
			{

			}
		}

		/// <summary>
		/// Each cache has its own lock object; the canonical-name dictionary is only touched inside
		/// s_CanonicalNameLookupLock.
		/// </summary>
		private static readonly object s_ActiveDirectoryNameOfCurrentMachineLock = new object();
		private static bool s_ActiveDirectoryNameOfCurrentMachineSet;
		private static string s_ActiveDirectoryNameOfCurrentMachine;
		private static readonly object s_DomainsLock = new object();
		private static string[] s_Domains;
		/// <summary>
		/// Keys are upper-cased input domain names; values are the directory's name or, when the
		/// domain was not found, the input as given.
		/// </summary>
		private static readonly IDictionary<string, string> s_CanonicalNameLookup = new Dictionary<string, string>();
		private static readonly object s_CanonicalNameLookupLock = new object();
	}
}
