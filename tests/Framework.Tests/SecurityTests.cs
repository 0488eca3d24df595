/*
 * Drives authentication and authorization of data-source users from end to end, the growing log-on
 * delay after failed passwords, error reporting for unknown or badly formed users, and the
 * categories the audit module writes. Each test first registers its services with RegisterServices
 * and only then resolves the client, so the client sees the provider, team service and query rows
 * given there. The object factory's resolver is shared state: Dispose clears it after each test,
 * and the collection attribute keeps these tests from running alongside other tests that use it.
 */
namespace Framework.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Security;
    using System.Security.Authentication;
    using Framework.Common.Auditing;
    using Framework.Common.DataAccess;
    using Framework.Common.Factory;
    using Framework.Common.Security;
    using Framework.Interfaces.DataSourceDrivers;
    using Framework.Interfaces.Security;
    using Framework.Interfaces.Teams;
    using Framework.Services;
    using Xunit;

    // Data-source users as the program authenticates and authorizes them: DsdSecurityClient from the program's object factory,
    // the authentication provider and team service stand-ins registered in it, privileges from the program's privilege reader
    // over the rows of ApplicationFramework.GetRolePrivilege.
    [Collection("Object factory")]
    public sealed class SecurityTests : IDisposable
    {
        /// <summary>
        /// The identity of the user jdoe, in the four-part form that the client returns and that
        /// the team service is keyed by.
        /// </summary>
        private const string Jdoe = "internal:database:7:jdoe";
        /// <summary>
        /// Operators is listed twice for jdoe below, to show that the teams come back without the
        /// duplicate.
        /// </summary>
        private static readonly Team Operators = new Team(Guid.NewGuid(), "Operators");
        private static readonly Team Engineers = new Team(Guid.NewGuid(), "Engineers");

        public void Dispose() => ObjectFactory.Resolver = null;

        /// <summary>
        /// AuthenticateUser takes the password as a SecureString, so the test text is copied into
        /// one, a character at a time.
        /// </summary>
        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        private static AuthenticationProviderService RegisterServices()
        {
            var provider = new AuthenticationProviderService();
            // jdoe has user level 2 and a group name written in lower case; mallory has level 1 in
            // the Supervisor group.
            provider.AddUser("jdoe", "s3cret", new DataSourceUser("ION", Jdoe, "7", 2, "operation"));
            provider.AddUser("mallory", "guess", new DataSourceUser("ION", "internal:database:9:mallory", "9", 1, "Supervisor"));
            ObjectFactory.Resolver.RegisterInstance<IAuthenticationProvider>(provider);
            // Operators appears twice in jdoe's list of teams.
            ObjectFactory.Resolver.RegisterInstance<ITeamService>(new TeamService(new Dictionary<string, Team[]> { { Jdoe, new[] { Operators, Engineers, Operators } } }));
            // The privilege reader's stored procedure returns three tables: two role-privilege
            // rows, then an empty role-privilege table and an empty privilege-team table.
            ObjectFactory.Resolver.RegisterInstance<IQueryExecutor>(new StoredProcedureRows().Returns("ApplicationFramework.GetRolePrivilege",
                StoredProcedureRows.Table("Role,Privilege", new object[] { "Observer", "ViewAlarms" }, new object[] { "User", "AckAlarms" }),
                StoredProcedureRows.Table("Role,Privilege"),
                StoredProcedureRows.Table("Privilege,Team")));
            // Returned so that a test can add more users to the provider already registered.
            return provider;
        }

        [Fact]
        public void DsdSecurityClient_AuthenticatesADataSourceUser_AndAuthorizesItWithRolesPrivilegesAndTeams()
        {
            RegisterServices();
            var client = ObjectFactory.Resolve<ISecurityClient>();
            Assert.IsType<DsdSecurityClient>(client);

            // On success the client returns the user's identity string.
            string identity = client.AuthenticateUser("jdoe", Secure("s3cret"));
            Assert.Equal(Jdoe, identity);

            UserAuthorization authorization = AuthorizationFactory.GetAuthorization(identity, false);
            Assert.True(authorization.UserIdentity.IsAuthenticated);
            Assert.Equal(new[] { "Observer", "User" }, authorization.Roles); // user level 2: the first two privilege levels
            Assert.Equal(new[] { "ViewAlarms", "AckAlarms" }, authorization.Privileges);
            Assert.Equal(AccessLevel.Operation, authorization.UserIdentity.AccessLevel); // the user group, in any case
            Assert.Equal(DataSourceUserPrivilege.Component, authorization.UserIdentity.UserPrivilege);
            // The team repeated in the team service's list comes back once, in first-seen order.
            Assert.Equal(new[] { "Operators", "Engineers" }, authorization.Teams.Select(t => t.Name));

            // GetUsers lists the provider's users in the order they were added, each with the
            // access level of its group.
            Assert.Equal(new List<AccessLevel> { AccessLevel.Operation, AccessLevel.Supervisor }, client.GetUsers().Select(u => u.AccessLevel));
        }

        [Fact]
        public void DsdSecurityClient_RefusesAWrongPassword_AndDelaysTheUsersNextLogOn_UntilOneSucceeds()
        {
            RegisterServices();
            var client = ObjectFactory.Resolve<ISecurityClient>();

            // A wrong password gives null rather than an exception, and it counts as a failure for
            // mallory.
            Assert.Null(client.AuthenticateUser("mallory", Secure("s3cret")));

            // The stopwatch measures how long the correct password takes after that failure.
            var clock = Stopwatch.StartNew();
            Assert.Equal("internal:database:9:mallory", client.AuthenticateUser("mallory", Secure("guess")));
            Assert.True(clock.Elapsed >= TimeSpan.FromSeconds(2), "one failure delays the next log-on by two seconds");

            clock.Restart();
            client.AuthenticateUser("mallory", Secure("guess"));
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(1), "a successful log-on clears the delay");
        }

        [Fact]
        public void UserLockoutManager_DoublesTheDelayWithEachFailure_UpToTenSeconds()
        {
            // The manager is used on its own here, so the delays are read without any log-on
            // taking place.
            var lockout = new UserLockoutManager();
            var delays = new List<double>();
            for (int failure = 0; failure < 5; failure++)
            {
                lockout.LogOnFailed("mallory");
                delays.Add(lockout.GetLogOnDelay("mallory").TotalSeconds);
            }

            // The delay starts at two seconds and doubles with each failure: 2, 4, 8, then 16 is
            // capped to 10 and stays there.
            Assert.Equal(new double[] { 2, 4, 8, 10, 10 }, delays);
            // Failures are counted per user name, so a user with none has no delay.
            Assert.Equal(TimeSpan.Zero, lockout.GetLogOnDelay("jdoe"));
            lockout.ResetUserLogOn("mallory");
            Assert.Equal(TimeSpan.Zero, lockout.GetLogOnDelay("mallory"));
        }

        [Fact]
        public void DsdSecurityClient_ReportsUnknownMalformedAndUnreachableUsers()
        {
            var provider = RegisterServices();
            // An identity that is not in the four-part form.
            provider.AddUser("legacy", "x", new DataSourceUser("ION", "legacy-user", "3", 0, "Guest"));
            // A user level and a group that no mapping knows.
            provider.AddUser("blocked", "x", new DataSourceUser("ION", "internal:database:4:blocked", "4", 99, "NoSuchGroup"));
            var client = ObjectFactory.Resolve<ISecurityClient>();

            // An identity the provider does not know gives null.
            Assert.Null(client.GetUserAuthorization("internal:database:8:nobody"));
            Assert.Equal("The data source user information is not in a valid format: legacy-user",
                Assert.Throws<AuthenticationException>(() => client.GetUserAuthorization("legacy-user")).Message);

            var blocked = client.GetUserAuthorization("internal:database:4:blocked");
            Assert.Equal(AccessLevel.Block, blocked.UserIdentity.AccessLevel); // an unknown group
            Assert.Equal(DataSourceUserPrivilege.None, blocked.UserIdentity.UserPrivilege);
            Assert.Empty(blocked.Roles); // a user level beyond the known ones
            Assert.Empty(blocked.Teams);

            ObjectFactory.Resolver = null; // the provider is no longer there
            // The client was resolved before the resolver was cleared; it looks the provider up on
            // each call, and the failed lookup comes back wrapped in the authentication error.
            var unreachable = Assert.Throws<AuthenticationException>(() => client.AuthenticateUser("jdoe", Secure("s3cret")));
            Assert.Equal("Error attempting to authenticate user 'jdoe'.", unreachable.Message);
            Assert.IsType<ResolutionFailedException>(unreachable.InnerException);
        }

        [Fact]
        public void AuditModule_WritesUserAndSoftwareEntries_UnderTheirCategories()
        {
            var log = new AuditLog();
            // Module is written as the application module on those entries that carry one.
            var module = new AuditModule(log) { Module = "AlarmViewer" };

            module.WriteUserAuthenticationLogOn(Jdoe);
            module.WriteConfigurationChange(Jdoe, "Saved alarm view");
            module.WriteUserAccountChange(Jdoe, "internal:database:9:mallory", "Locked");
            var error = new InvalidOperationException("disk full");
            // false marks the scheduled event as failed, which selects the ScheduledEventFailed
            // category.
            module.WriteScheduledEvent("Nightly export", false);
            module.WriteUnhandledException(error, "Export stopped");

            Assert.Equal(new[]
            {
                UserAuditCategory.AuthenticationLogOn, UserAuditCategory.ConfigurationChange, UserAuditCategory.AccountChange,
                SoftwareAuditCategory.ScheduledEventFailed, SoftwareAuditCategory.UnhandledException
            }, log.Entries.Select(e => e.Category));
            // The log-on and account-change entries carry no module; the configuration change and
            // both software entries carry it.
            Assert.Equal(new[] { null, "AlarmViewer", null, "AlarmViewer", "AlarmViewer" }, log.Entries.Select(e => e.ApplicationModule));
            Assert.Equal(new[] { Jdoe, Jdoe, Jdoe, null, null }, log.Entries.Select(e => e.User)); // the account changed is not written
            // The exception is kept, as the same object, as the state of its entry.
            Assert.Same(error, log.Entries.Last().State);
        }
    }
}
