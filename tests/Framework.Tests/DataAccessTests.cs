/*
 * Tests the framework's data-access layer: the SQL query executor and command factory that the
 * object factory builds, and the services that read through IQueryExecutor. The connection strings
 * point at a host that refuses connections, so calls that reach SqlClient expect SqlException.
 * Tests that need rows register StoredProcedureRows as the executor; it serves a prepared DataSet
 * for each procedure name and records every query it is given. Dispose resets
 * ObjectFactory.Resolver to null after each test, discarding the instances that test registered.
 * Calls that open a connection go through CallDatabase.
 */
namespace Framework.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Threading;
    using Framework.Common.DataAccess;
    using Framework.Common.DataAccess.SqlClient;
    using Framework.Common.Exceptions;
    using Framework.Common.Factory;
    using Framework.Common.Security;
    using Framework.Common.Time;
    using Framework.Interfaces.ProviderEngine;
    using Framework.Interfaces.Security;
    using Framework.Interfaces.Teams;
    using Framework.Interfaces.Time;
    using Framework.Services;
    using Xunit;

    /// <summary>
    /// The rows the product database's stored procedures return, by procedure: the database seam of the code that reads
    /// through IQueryExecutor. The queries it is given are kept with their parameters.
    /// </summary>
    internal sealed class StoredProcedureRows : IQueryExecutor
    {
        /// <summary>
        /// Keyed by procedure name, which Read matches against Query.CommandText; calling Returns
        /// again for the same name replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<string, DataSet> _results = new Dictionary<string, DataSet>();

        /// <summary>
        /// Every add and every copy takes the lock, so Queries always returns a consistent
        /// snapshot.
        /// </summary>
        private readonly List<Query> _queries = new List<Query>();

        /// <summary>The queries given so far, oldest first.</summary>
        public IList<Query> Queries
        {
            // Returns a copy, so callers iterate without holding the lock and later queries do not
            // change the list they hold.
            get { lock (_queries) return _queries.ToArray(); }
        }

        /// <summary>
        /// The count Execute reports; the privilege test sets it to 0 to make a write count as
        /// failed.
        /// </summary>
        public int RowsAffected { get; set; } = 1;

        /// <summary>A result set; a column takes the type of its first value that is not DBNull.</summary>
        public static DataTable Table(string columns, params object[][] rows)
        {
            var table = new DataTable();
            string[] names = columns.Split(',');
            for (int i = 0; i < names.Length; i++)
            {
                // Scans column i down all rows for the first value that is not DBNull; with no
                // rows, or only DBNull, the column falls back to string. Example: Entry,Formula
                // with rows (10,"today") and (11,DBNull) gives an Int32 column and a String
                // column.
                object sample = rows.Select(r => r[i]).FirstOrDefault(v => v != DBNull.Value);
                table.Columns.Add(names[i], sample == null ? typeof(string) : sample.GetType());
            }
            foreach (object[] row in rows)
            {
                // Each row array must give one value per column, in column order; DBNull is
                // accepted in any column.
                table.Rows.Add(row);
            }
            return table;
        }

        public StoredProcedureRows Returns(string procedure, params DataTable[] resultSets)
        {
            var dataSet = new DataSet();
            // The result sets keep the order they were given in, which is the order the services
            // read them in.
            dataSet.Tables.AddRange(resultSets);
            _results[procedure] = dataSet;
            return this;
        }

        /// <summary>
        /// A reader over every table, so a service can step from one result set to the next with
        /// NextResult.
        /// </summary>
        public IDataReader GetDataReader(Query query) => Read(query).CreateDataReader();

        /// <summary>
        /// Copies the first table, so a caller that changes it leaves the registered rows intact.
        /// </summary>
        public DataTable GetDataTable(Query query) => Read(query).Tables[0].Copy();

        /// <summary>
        /// Writes are only recorded; nothing is stored, and the returned count is whatever
        /// RowsAffected holds.
        /// </summary>
        public int Execute(Query query)
        {
            lock (_queries) _queries.Add(query);
            return RowsAffected;
        }

        public int Fill(DataTable table, Query query) => throw new NotSupportedException();

        public int Fill(DataSet dataSet, Query query) => throw new NotSupportedException();

        public object GetScalar(Query query) => throw new NotSupportedException();

        public object GetValue(Query query) => throw new NotSupportedException();

        public ITransactionExecutor GetTransactionExecutor(string storageIdentifier) => throw new NotSupportedException();

        private DataSet Read(Query query)
        {
            lock (_queries) _queries.Add(query);
            DataSet dataSet;
            // A procedure without registered rows throws InvalidOperationException naming it,
            // after the query has already been recorded.
            if (!_results.TryGetValue(query.CommandText, out dataSet))
            {
                throw new InvalidOperationException("The database has no procedure " + query.CommandText + ".");
            }
            return dataSet;
        }
    }

    // Query execution against the product database, which this machine lacks: its connection strings (App.config) point at
    // 127.0.0.1, where the connection is refused after its one-second timeout. The program's object factory (attribute
    // targets and the unity section) joins the parts; the database's rows, where a test needs them, come from StoredProcedureRows.
    [Collection("Object factory")]
    public sealed class DataAccessTests : IDisposable
    {
        /// <summary>
        /// The user identity value passed as a parameter and returned in the licence rows.
        /// </summary>
        private const string Jdoe = "internal:database:7:jdoe";

        public void Dispose() => ObjectFactory.Resolver = null;

        private static object[] Row(params object[] values) => values;

        // Mono's WCF leaves an ambient TransactionScope on a thread that opened a service host (other tests host services), and
        // SqlClient will not open a connection under it once it is complete: the database is called from a thread of its own.
        private static Exception CallDatabase(Action call)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    call();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.Start();
            // Join blocks until the call has finished and makes the thread's write to error
            // visible before it is read.
            thread.Join();
            return error;
        }

        [Fact]
        public void QueryExecutor_OfTheProgram_ConnectsThroughTheStorageConfiguration_AndReportsWhatTheDatabaseRefuses()
        {
            IQueryExecutor executor = ObjectFactory.Resolve<IQueryExecutor>();
            // The program's registrations resolve the interface to the SQL executor, so the calls
            // below really try to connect.
            Assert.IsType<SqlQueryExecutor>(executor);

            var builder = new QueryBuilder("ApplicationFramework");
            Assert.IsType<SqlException>(CallDatabase(() => executor.GetDataTable(builder.NewQuery("Security.GetWebClientLicenses"))));

            // No connection string: the storage configuration says which one is missing
            var missing = Assert.Throws<StorageConfigurationException>(() => executor.Execute(new QueryBuilder("Metadata").NewQuery("Security.GetAllTeamsAndMembers")));
            Assert.Contains("Connection string 'Metadata' is not in the application configuration.", missing.Message);
            var storage = ObjectFactory.Resolve<IStorageConfiguration>();
            Assert.False(storage.IsConnectionStringDefined("Metadata"));
            Assert.Equal(StorageIdentifier.DefaultCommandTimeoutSeconds, storage.GetCommandTimeout("ApplicationFramework")); // none configured

            // A query that asks for an output value without an output parameter never reaches the database
            var noOutput = Assert.Throws<QueryExecutionException>(() => executor.GetValue(builder.NewQuery("Dashboard.GetViewingPeriodConfiguration")));
            Assert.Equal("Dashboard.GetViewingPeriodConfiguration", noOutput.TargetQuery.CommandText);

            // The privilege writer reports the refused connection as a privilege not written
            bool written = true;
            // The writer handles the refusal itself: CallDatabase returns null, and the result
            // changes from true to false.
            Assert.Null(CallDatabase(() => written = ObjectFactory.Resolve<IPrivilegeWriter>().AssociateTeamsToPrivilege("ViewAlarms", Guid.NewGuid(), true)));
            Assert.False(written);
        }

        [Fact]
        public void SqlQueryClientFactory_BuildsProcedureAndTextCommands_WithTypedOutputAndTableParameters()
        {
            // Creating a connection does not open it, so these checks need no database.
            var factory = new SqlQueryClientFactory();
            var connection = Assert.IsType<SqlConnection>(factory.CreateConnection("ApplicationFramework"));
            Assert.Equal(ConnectionState.Closed, connection.State);
            Assert.Equal("127.0.0.1", connection.DataSource);

            var ids = new DataTable();
            ids.Columns.Add("Id", typeof(int));
            var query = new QueryBuilder("ApplicationFramework").NewQuery("Security.UpdateWebClientLicense",
                QueryParameter.Create("@UserIdentityId", Jdoe), QueryParameter.Create("@Issued", false),
                QueryParameter.CreateOutput("@Count", DbType.Int32), QueryParameter.Create("@Ids", "dbo.IdList", ids));
            // The command is only built, not executed; no transaction is passed.
            var command = (SqlCommand)factory.CreateCommand(query, connection, null);

            Assert.Equal(CommandType.StoredProcedure, command.CommandType);
            Assert.Equal(StorageIdentifier.DefaultCommandTimeoutSeconds, command.CommandTimeout);
            // Parameters keep the order in which they were added.
            Assert.Equal(new[] { "@UserIdentityId", "@Issued", "@Count", "@Ids" }, command.Parameters.Cast<SqlParameter>().Select(p => p.ParameterName));
            // The DbType is taken from the value: false gives Boolean.
            Assert.Equal(DbType.Boolean, command.Parameters["@Issued"].DbType);
            Assert.Equal(ParameterDirection.Output, command.Parameters["@Count"].Direction);
            // A DataTable value together with a type name becomes a structured, table-valued
            // parameter.
            Assert.Equal(SqlDbType.Structured, command.Parameters["@Ids"].SqlDbType);
            Assert.Equal("dbo.IdList", command.Parameters["@Ids"].TypeName);

            var text = new Query { CommandText = "SELECT 1", StorageIdentifier = "ApplicationFramework", IsTextQuery = true };
            // IsTextQuery switches the command type from StoredProcedure to Text.
            Assert.Equal(CommandType.Text, factory.CreateCommand(text, connection, null).CommandType);

            // Refused before any connection: a table parameter without its type, a second parameter of a name, another database
            var untyped = new Query { CommandText = "Security.RevokeWebClientLicenses", StorageIdentifier = "ApplicationFramework" };
            untyped.Parameters.Add(new QueryParameter("@Ids") { Value = new DataTable() });
            Assert.Throws<StorageConfigurationException>(() => factory.CreateCommand(untyped, connection, null));
            // The parameter collection rejects a second @Issued as soon as it is added, before any
            // command is built.
            Assert.Throws<ArgumentException>(() => query.Parameters.Add(QueryParameter.Create("@Issued", true)));
            // This factory refuses a query whose StorageIdentifier names another database, with
            // the message checked below.
            var other = new DatabaseQueryClientFactory("ION_Network", factory);
            Assert.Equal("Expected query against database 'ION_Network' but got 'ApplicationFramework'.",
                Assert.Throws<QueryExecutionException>(() => other.CreateCommand(query, connection, null)).Message);
        }

        [Fact]
        public void TimeZoneNameLists_AskTheNetworkDatabase_AndPassItsRefusalOn()
        {
            // Both lookups read from the database and let the SqlException reach the caller.
            Assert.IsType<SqlException>(CallDatabase(() => ObjectFactory.Resolve<IWindowsTimeZones>().GetNames("Europe/Paris", "en")));
            Assert.IsType<SqlException>(CallDatabase(() => ObjectFactory.Resolve<IIanaTimeZones>().GetIanaTimeZoneNames("en")));
        }

        [Fact]
        public void DashboardViewingPeriodStore_ReadsDateListsEntriesFormulasAndAggregations_FromItsFourResultSets()
        {
            // Four result sets in the order the store reads them: the lists, the entries with
            // their List id, the formulas for each Entry, and the aggregations for each Entry.
            var rows = new StoredProcedureRows().Returns("Dashboard.GetViewingPeriodConfiguration",
                StoredProcedureRows.Table("Id,Name", Row(1, "Energy"), Row(2, "Demand")),
                StoredProcedureRows.Table("Key,Name,Resource,Refresh,List", Row(10, "Today", "R.Today", 60, 1), Row(11, "Last7", "R.Last7", 900, 2)),
                StoredProcedureRows.Table("Entry,Formula", Row(10, "today"), Row(11, DBNull.Value)),
                StoredProcedureRows.Table("Entry,Key,Name,Default,Resource,Sort", Row(11, 5, "Daily", true, "R.Daily", 2.5)));
            // Registered on the resolver, so the store resolved next reads these rows instead of
            // querying SQL.
            ObjectFactory.Resolver.RegisterInstance<IQueryExecutor>(rows);

            var lists = ObjectFactory.Resolve<IViewingPeriodStore>().GetViewingPeriods().ToList();

            Assert.Equal(new[] { "Energy", "Demand" }, lists.Select(l => l.Name));
            var today = lists[0].Entries.Single();
            // Entry 10 has List 1, so it belongs to Energy, and its Refresh value of 60 becomes
            // MinimumRefreshSeconds.
            Assert.Equal(new object[] { 10, "Today", "R.Today", 60 }, new object[] { today.Key, today.Name, today.ResourceClassName, today.MinimumRefreshSeconds });
            Assert.Equal(new[] { "today" }, today.Formulas);
            var last7 = lists[1].Entries.Single();
            Assert.Equal(new[] { string.Empty }, last7.Formulas); // a null formula is kept as empty
            // The aggregation row with Entry 11 attaches to Last7, and its Sort value 2.5 becomes
            // SortOrder.
            var daily = last7.AllowedAggregations.Single();
            Assert.Equal(new object[] { 5, "Daily", true, 2.5 }, new object[] { daily.Key, daily.Name, daily.IsDefaultSelection, daily.SortOrder });
            // The store sends its query to the ApplicationFramework database.
            Assert.Equal("ApplicationFramework", rows.Queries.First(q => q.CommandText == "Dashboard.GetViewingPeriodConfiguration").StorageIdentifier);

            // Only two result sets: the formulas set is missing, and the store throws
            // ModuleException instead of returning lists without formulas.
            rows.Returns("Dashboard.GetViewingPeriodConfiguration", StoredProcedureRows.Table("Id,Name"), StoredProcedureRows.Table("Key,Name,Resource,Refresh,List"));
            Assert.EndsWith("missing data for date list formulas.", Assert.Throws<ModuleException>(() => ObjectFactory.Resolve<IViewingPeriodStore>().GetViewingPeriods()).Message);
        }

        [Fact]
        public void PrivilegeReader_GrantsRolePrivilegesLessExclusions_AndTeamPrivilegesOnlyToTheirTeams_AndTheWriterSendsTheGrant()
        {
            Guid operators = Guid.NewGuid(), engineers = Guid.NewGuid();
            // Result sets: the privileges of each role, the privileges excluded per role, and the
            // team that each team-based privilege is tied to.
            var rows = new StoredProcedureRows().Returns("ApplicationFramework.GetRolePrivilege",
                StoredProcedureRows.Table("Role,Privilege", Row("Observer", "ViewAlarms"), Row("User", "ViewAlarms"), Row("User", "AckAlarms"), Row("User", "EditViews")),
                StoredProcedureRows.Table("Role,Privilege", Row("User", "EditViews")),
                StoredProcedureRows.Table("Privilege,Team", Row("AckAlarms", operators), Row("ViewAlarms", DBNull.Value)));
            ObjectFactory.Resolver.RegisterInstance<IQueryExecutor>(rows);
            var reader = ObjectFactory.Resolve<IPrivilegeReader>();

            // Observer gives ViewAlarms; User gives ViewAlarms, AckAlarms and EditViews, less the
            // excluded EditViews; with no team list, no team filter applies.
            Assert.Equal(new[] { "ViewAlarms", "AckAlarms" }, reader.GetPrivileges(new[] { "Observer", "User" })); // no teams: all
            // Both remaining privileges are listed as team-based, so an empty team list removes
            // both.
            Assert.Empty(reader.GetPrivileges(new[] { "Observer", "User" }, new Guid[0])); // team privileges without a team
            // The operators team is tied to AckAlarms only, so ViewAlarms is dropped.
            Assert.Equal(new[] { "AckAlarms" }, reader.GetPrivileges(new[] { "User" }, new[] { new Team(operators, "Operators") }));
            Assert.Empty(reader.GetPrivileges(new[] { "User" }, new[] { engineers }));
            // The global team id receives both team-based privileges.
            Assert.Equal(new[] { "ViewAlarms", "AckAlarms" }, reader.GetPrivileges(new[] { "User" }, new[] { TeamResource.GlobalTeamId }));
            Assert.Equal(new[] { "AckAlarms", "ViewAlarms" }, reader.GetTeamBasedPrivileges().OrderBy(p => p));
            Assert.Equal(2, rows.Queries.Count(q => q.CommandText == "ApplicationFramework.GetRolePrivilege")); // read once and cached; the team-based privileges read again

            var writer = ObjectFactory.Resolve<IPrivilegeWriter>();
            Assert.True(writer.AssociateTeamsToPrivilege("AckAlarms", engineers, false));
            var grant = rows.Queries.Last(q => q.CommandText == "ApplicationFramework.SetTeamPrivilege");
            // The grant passes the privilege, the team id and the flag, in that order.
            Assert.Equal(new object[] { "AckAlarms", engineers, false }, grant.Parameters.Select(p => p.Value));
            // With no row affected, the writer reports the privilege as not written.
            rows.RowsAffected = 0;
            Assert.False(writer.AssociateTeamsToPrivilege("AckAlarms", engineers, true));
        }

        [Fact]
        public void PrivilegeReader_WithoutTheExclusionsResultSet_GrantsNothing_AndReportsWhatIsMissing()
        {
            // Only the role privileges table is given, so the exclusions set is missing.
            ObjectFactory.Resolver.RegisterInstance<IQueryExecutor>(new StoredProcedureRows().Returns("ApplicationFramework.GetRolePrivilege",
                StoredProcedureRows.Table("Role,Privilege", Row("User", "AckAlarms"), Row("User", "EditViews"))));

            var error = Assert.Throws<ModuleException>(() => ObjectFactory.Resolve<IPrivilegeReader>().GetPrivileges(new[] { "User" }));
            Assert.Equal("Missing result set for role privilege exclusions.", error.Message);
        }

        [Fact]
        public void WebClientLicenseManager_WithTheRefusingLicenceServer_LeavesEvenAPreviouslyLicensedUserUnlicensed()
        {
            var issued = new DateTime(2024, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            // The stored status says registered and issued, yet verification below still ends
            // Unlicensed.
            var rows = new StoredProcedureRows()
                .Returns("Security.GetWebClientLicenseStatus", StoredProcedureRows.Table("Registered,Issued,DateRegistered,DateIssued", Row(1, 1, issued, issued)))
                .Returns("Security.GetWebClientLicenses", StoredProcedureRows.Table("Registered,Issued,DateRegistered,DateIssued,UserId", Row(1, 1, issued, issued, Jdoe)));
            ObjectFactory.Resolver.RegisterInstance<IQueryExecutor>(rows);
            // The provider engine service stands as the licence server here, and it refuses, so
            // the licence cannot be confirmed.
            ObjectFactory.Resolver.RegisterInstance<IRequest>(new ProviderEngineService());
            var manager = ObjectFactory.Resolve<IWebClientLicenseManager>();

            Assert.Equal(WebClientLicenseStatus.Unlicensed, manager.VerifyLicense(new UserIdentity(Jdoe)));
            // Verification writes the outcome back in exactly one update, with the user and false.
            var update = rows.Queries.Single(q => q.CommandText == "Security.UpdateWebClientLicense");
            Assert.Equal(new object[] { Jdoe, false }, update.Parameters.Select(p => p.Value)); // the licence is taken back

            var count = manager.GetNumberOfLicenses();
            Assert.Equal(0, count.Total);
            // With the server refusing, Total is 0 and Remaining reads -1.
            Assert.Equal(-1, count.Remaining);
            // A null identity gives OperationFailed rather than an exception.
            Assert.Equal(WebClientLicenseStatus.OperationFailed, manager.VerifyLicense(null));
        }
    }
}
