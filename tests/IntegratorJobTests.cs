/*
 * Each test points the static CommonSettings.ConnectionString at a new SQLite file built by
 * NewStore, takes a job from NewJob with Start already run, then calls Poll or ExecuteItem and
 * checks the rows left behind. Ids and Scalar read the store through their own connection and bind
 * @Executor on every statement, so seed rows and filters can name this executor. Because the
 * connection string is one static value, the assembly attribute turns off parallel tests.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using ExternalIntegration.ExternalIntegratorBase;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.Entities.Communications;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExternalIntegration.Tests
{
    /// <summary>
    /// The job as the start sets it up, driven through the host's Start() and Poll(), each test on
    /// a new store made from db/schema.sql. States: 0 Pending, 1 Executing, 2 Executed, 3 Failed.
    /// </summary>
    public class IntegratorJobTests
    {
        // No Windows service runs here, so the executor is the machine name and a dot.
        private static readonly string Executor = Environment.MachineName + ".";

        // Catalogs are loaded once a process, so every store holds this one: in integration Erp,
        // Update needs Create, and Notify may follow Audit.
        private const string Catalog = @"INSERT INTO ProcedureProfileCatalog VALUES ('Cat', 1, '{""IntegrationConfiguration"":{""Items"":[{""Name"":""Erp"",""Actions"":[
            {""UniqueName"":""Create""},
            {""UniqueName"":""Update"",""DependsOn"":[{""UniqueName"":""Create""}]},
            {""UniqueName"":""Notify"",""DependsOn"":[{""UniqueName"":""Audit"",""Optional"":true}]}]}]}}');";

        /// <summary>
        /// Only Start runs here. Item 1, Executing under this executor, must come back Pending with
        /// one retry. Item 2, Executing under another executor, must keep its state and its
        /// counter.
        /// </summary>
        [Fact]
        public void StartRetriesTheItemsLeftExecutingByThisExecutorOnly()
        {
            NewStore("INSERT INTO PlatformExternalItem (Id, State, ExecutedBy) VALUES (1, 1, @Executor), (2, 1, 'OTHER.Service');");
            NewJob(4);
            Assert.Equal("1", Ids("State = 0 AND RetryCounter = 1"));
            Assert.Equal("2", Ids("State = 1 AND RetryCounter = 0"));
        }

        [Fact]
        public void PollClaimsHalfFromTheCompanyQueryAndTheRestFromTheOther()
        {
            NewStore("INSERT INTO PlatformExternalItem (Id, CompanyCode) VALUES (1, NULL), (2, NULL), (3, NULL), (4, 'C1'), (5, 'C1'), (6, 'C1');");
            // With room for four, two items come from the company query (4 and 5 of C1) and two
            // from the other (1 and 2), the lowest Ids of each, so 3 and 6 stay Pending.
            Assert.Equal(4, NewJob(4).Poll());
            Assert.Equal("1,2,4,5", Ids("State = 2 AND ExecutedBy = @Executor"));
            Assert.Equal("3,6", Ids("State = 0"));

            // The store goes down after a page is read: the claim of item 6 fails, so does the
            // next page's read, and the search ends without claiming anything.
            Scalar("CREATE TRIGGER Down BEFORE UPDATE ON PlatformExternalItem BEGIN DELETE FROM StoredQuery; SELECT RAISE(FAIL, 'down'); END;");
            // NewJob(4) is evaluated on the test thread, so Start runs there and only Poll runs in
            // the task. The ten-second wait turns a search that never ends into a failed assertion
            // rather than a hung test.
            var poll = Task.Run(NewJob(4).Poll);
            Assert.True(poll.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(0, poll.Result);
            Assert.Equal("3,6", Ids("State = 0"));
        }

        [Fact]
        public void DependenciesHoldBackOrFailItems()
        {
            // Cat/Erp items take their dependencies from the catalog, and the Mail items, which
            // have no catalog, from DependentOf. A dependency that is Pending or Executing should
            // hold the item Pending (3 on 2, 7 on 8, 9 on 10), a Failed one should fail it (5 on
            // 6, 11 on 12), and the optional Audit with no item lets 4 run. Item 8 has no
            // ExecutedBy, so start-up recovery leaves it Executing through both polls.
            NewStore(@"INSERT INTO PlatformExternalItem (Id, CompanyCode, CatalogName, CatalogVersion, IntegrationName, InternalIdentifier, OperationUniqueName, DependentOf, State, InternalData) VALUES
                (1, 'C1', 'Cat', 1, 'Erp', 'X9', 'Update', NULL, 0, '{""GENERATE"":1}'),
                (2, NULL, 'Cat', 1, 'Erp', 'X1', 'Create', NULL, 0, '{}'),
                (3, NULL, 'Cat', 1, 'Erp', 'X1', 'Update', NULL, 0, '{}'),
                (4, NULL, 'Cat', 1, 'Erp', 'X2', 'Notify', NULL, 0, '{}'),
                (5, NULL, 'Cat', 1, 'Erp', 'X3', 'Update', NULL, 0, '{}'),
                (6, NULL, 'Cat', 1, 'Erp', 'X3', 'Create', NULL, 3, '{}'),
                (7, NULL, 'Cat', 1, 'Erp', 'X4', 'Update', NULL, 0, '{}'),
                (8, NULL, 'Cat', 1, 'Erp', 'X4', 'Create', NULL, 1, '{}'),
                (9, NULL, NULL, 0, 'Mail', 'Y1', 'Send', 'Prepare', 0, '{}'),
                (10, NULL, NULL, 0, 'Mail', 'Y1', 'Prepare', NULL, 0, '{}'),
                (11, NULL, NULL, 0, 'Mail', 'Y2', 'Send', 'Prepare', 0, '{}'),
                (12, NULL, NULL, 0, 'Mail', 'Y2', 'Prepare', NULL, 3, '{}');");
            // Twenty is above the twelve rows, so the batch size holds nothing back.
            var job = NewJob(20);

            job.Poll();
            Assert.Equal("1,2,4,10", Ids("State = 2"));
            Assert.Equal("5,11", Ids("State = 3 AND ExecutedBy = @Executor"));
            Assert.Equal("3,7,9", Ids("State = 0"));

            // Once 2 and 10 are Executed, items 3 and 9 can run, while 7 still waits on item 8.
            job.Poll();
            Assert.Equal("1,2,3,4,9,10", Ids("State = 2"));
            Assert.Equal("7", Ids("State = 0"));
        }

        [Fact]
        public void SynchronizedItemWaitsWhileAnotherOfItsOperationIsExecuting()
        {
            // Both items share catalog, integration and operation and have Synchronization 1. The
            // first poll should run only item 1, and the second, with nothing of that operation
            // Executing, should run item 2.
            NewStore(@"INSERT INTO PlatformExternalItem (Id, CatalogName, CatalogVersion, IntegrationName, InternalIdentifier, OperationUniqueName, Synchronization) VALUES
                (1, 'Cat', 1, 'Erp', 'X1', 'Create', 1), (2, 'Cat', 1, 'Erp', 'X2', 'Create', 1);");
            var job = NewJob(4);

            job.Poll();
            Assert.Equal("1", Ids("State = 2 AND ExecutedBy = @Executor"));
            Assert.Equal("2", Ids("State = 0"));

            job.Poll();
            Assert.Equal("1,2", Ids("State = 2"));
        }

        [Fact]
        public void ExecuteItemFailsTheItemAndRethrowsTaggedWithItsId()
        {
            NewStore("INSERT INTO PlatformExternalItem (Id, State, InternalData) VALUES (1, 1, 'not json');");
            var job = new DirectJob();

            // 'not json' makes deserializing fail. The item must end Failed with that exception's
            // message, and the exception must still reach the caller.
            var parseError = Assert.ThrowsAny<JsonException>(() => job.Execute(1));
            Assert.Equal(parseError.Message, Scalar("SELECT ErrorMessage FROM PlatformExternalItem WHERE State = 3"));

            var missing = Assert.ThrowsAny<Exception>(() => job.Execute(99));
            // No row 99 exists. Data must hold the id under the full name of PlatformExternalItem
            // as a long, since a boxed int 99 would not equal 99L.
            Assert.Equal(99L, missing.Data[typeof(PlatformExternalItem).FullName]);
        }

        private class DirectJob : IntegratorJobBase
        {
            /// <summary>
            /// Reaches the protected ExecuteItem without Start or Poll, passing a result set with
            /// nothing but Id set.
            /// </summary>
            public void Execute(long id) => ExecuteItem(new PlatformExternalItemGetNextConfiguredItemsQueryResultSet { Id = id });
        }

        private static void NewStore(string rows)
        {
            // A new file named by a Guid in the temp folder gives each test an empty store. Then
            // schema.sql, read from the current directory, the catalog and the rows run as one
            // multi-statement command.
            CommonSettings.ConnectionString = "Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            Scalar(File.ReadAllText("schema.sql") + Catalog + rows);
        }

        private static IntegratorJobBase NewJob(int maximumNumberOfItems)
        {
            var job = new IntegratorJobBase
            {
                QueryName = "PlatformExternalItemGetNextConfiguredItems",
                queryToRun = "PlatformExternalItemGetNextConfiguredCompanyItems",
                MaximumNumberOfItems = maximumNumberOfItems
            };
            job.Start();
            return job;
        }

        /// <summary>
        /// Joins the matching Ids with commas in Id order; for example, items 5 and 11 give "5,11".
        /// </summary>
        private static string Ids(string where) =>
            Scalar($"SELECT group_concat(Id) FROM (SELECT Id FROM PlatformExternalItem WHERE {where} ORDER BY Id)");

        private static string Scalar(string sql)
        {
            // A new connection on each call, apart from the thread-static one that
            // RepositoryContext opens for the job.
            using (var connection = new SqliteConnection(CommonSettings.ConnectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                command.Parameters.AddWithValue("@Executor", Executor);
                return command.ExecuteScalar()?.ToString();
            }
        }
    }
}
