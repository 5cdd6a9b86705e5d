// Stand-in for the maker's external-item entities and their repositories, over the SQLite store of db/schema.sql.
using System.Data;
using System.Linq;
using System.Text.Json;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.EntitiesBase.Helpers;

namespace Fenlalio.CommonLibrary.Entities
{
    public enum IntegrationStateEnum
    {
        Pending,
        Executing,
        Executed,
        Failed,
        ManualExecute
    }
}

namespace Fenlalio.CommonLibrary.Entities.Communications
{
    public class PlatformExternalItemGetNextConfiguredItemsQueryResultSet
    {
        public long Id { get; set; }
        public string CatalogName { get; set; }
        public int CatalogVersion { get; set; }
        public string CompanyCode { get; set; }
        public string ContextData { get; set; }
        public string DependentOf { get; set; }
        public string ErrorMessage { get; set; }
        public string ExecutedBy { get; set; }
        public string IntegrationName { get; set; }
        public string InternalData { get; set; }
        public string InternalIdentifier { get; set; }
        public string OperationUniqueName { get; set; }
        public int RetryCounter { get; set; }
        public IntegrationStateEnum State { get; set; }
        public int Synchronization { get; set; }
        public string UserCode { get; set; }
        public int VersionNumber { get; set; }
    }

    public class PlatformExternalItemItemToProcess
    {
        public long Id { get; set; }
        public string CatalogName { get; set; }
        public int CatalogVersion { get; set; }
        public string CompanyCode { get; set; }
        public string ContextData { get; set; }
        public string ErrorMessage { get; set; }
        public string ExecutedBy { get; set; }
        public string IntegrationName { get; set; }
        public string InternalData { get; set; }
        public string InternalIdentifier { get; set; }
        public string OperationUniqueName { get; set; }
        public int RetryCounter { get; set; }
        public IntegrationStateEnum State { get; set; }
        public string UserCode { get; set; }
        public int VersionNumber { get; set; }
        public bool IsDirty { get; set; }

        public static class Repository
        {
            /// <summary>
            /// Writes every field of each dirty item to its row while the row's VersionNumber
            /// still matches, and steps that number; throws when a row was not written.
            /// </summary>
            public static void Save(CustomList<PlatformExternalItemItemToProcess> items)
            {
                var fields = typeof(PlatformExternalItemItemToProcess).GetProperties()
                    .Where(p => p.Name != nameof(Id) && p.Name != nameof(VersionNumber) && p.Name != nameof(IsDirty))
                    .Select(p => $"{p.Name} = @{p.Name}");
                var sql = $"UPDATE PlatformExternalItem SET {string.Join(", ", fields)}, VersionNumber = VersionNumber + 1 " +
                          "WHERE Id = @Id AND VersionNumber = @VersionNumber";
                foreach (var item in items.Where(i => i.IsDirty))
                {
                    if (RepositoryContext.Execute(sql, item) == 0)
                        throw new DBConcurrencyException($"PlatformExternalItem {item.Id} was not written.");
                }
            }

            public static PlatformExternalItemItemToProcess GetById(long id)
            {
                return RepositoryContext.Query<CustomList<PlatformExternalItemItemToProcess>>(
                    "SELECT * FROM PlatformExternalItem WHERE Id = @Id", new { Id = id }).Single();
            }
        }
    }

    public class PlatformExternalItem
    {
        public long Id { get; set; }
        public IntegrationStateEnum State { get; set; }
        public string OperationUniqueName { get; set; }

        public static class Repository
        {
            /// <summary>
            /// Items left Executing by the executor go back to Pending, with one more retry.
            /// </summary>
            public static void PlatformExternalItemRetryItemsByExecutor(string executedBy)
            {
                RepositoryContext.Execute("UPDATE PlatformExternalItem SET State = @Pending, RetryCounter = RetryCounter + 1 " +
                                          "WHERE State = @Executing AND ExecutedBy = @ExecutedBy",
                    new { Pending = IntegrationStateEnum.Pending, Executing = IntegrationStateEnum.Executing, ExecutedBy = executedBy });
            }

            /// <summary>
            /// Runs the statement stored under queryName. The meaning of the maker's last flag is
            /// not known; it is not used.
            /// </summary>
            public static PagedList<T> GetCustomList<T>(RepositoryParameterCollection parameters, string queryName, bool flag)
            {
                var text = RepositoryContext.Query<CustomList<StoredQuery>>("SELECT Text FROM StoredQuery WHERE Name = @Name", new { Name = queryName }).Single().Text;
                return RepositoryContext.Query<PagedList<T>>(text, parameters);
            }

            /// <summary>
            /// Writes the state of the item while its VersionNumber still matches and no other item
            /// of the same catalog, integration and operation is Executing; throws when it was not
            /// written.
            /// </summary>
            public static void PlatformExternalItemUpdateStateSingleton(long id, string catalogName, int catalogVersion, string operationUniqueName,
                string integrationName, IntegrationStateEnum state, int versionNumber, string executedBy)
            {
                var sql = "UPDATE PlatformExternalItem SET State = @State, ExecutedBy = @ExecutedBy, VersionNumber = VersionNumber + 1 " +
                          "WHERE Id = @Id AND VersionNumber = @VersionNumber AND NOT EXISTS (SELECT 1 FROM PlatformExternalItem o " +
                          "WHERE o.Id <> @Id AND o.CatalogName IS @CatalogName AND o.CatalogVersion = @CatalogVersion AND " +
                          "o.IntegrationName IS @IntegrationName AND o.OperationUniqueName IS @OperationUniqueName AND o.State = @Executing)";
                var values = new
                {
                    Id = id, CatalogName = catalogName, CatalogVersion = catalogVersion, OperationUniqueName = operationUniqueName,
                    IntegrationName = integrationName, State = state, VersionNumber = versionNumber, ExecutedBy = executedBy,
                    Executing = IntegrationStateEnum.Executing
                };
                if (RepositoryContext.Execute(sql, values) == 0)
                    throw new DBConcurrencyException($"PlatformExternalItem {id} was not written.");
            }

            public static CustomList<PlatformExternalItem> GetByInternalIdentifier(string internalIdentifier, string integrationName)
            {
                return RepositoryContext.Query<CustomList<PlatformExternalItem>>(
                    "SELECT Id, State, OperationUniqueName FROM PlatformExternalItem WHERE InternalIdentifier = @InternalIdentifier AND IntegrationName = @IntegrationName",
                    new { InternalIdentifier = internalIdentifier, IntegrationName = integrationName });
            }
        }

        private class StoredQuery
        {
            public string Text { get; set; }
        }
    }

    public static class PlatformExternalItemHelper
    {
        public static JsonElement DeserializePlatformExternalItemData(string internalData)
        {
            return JsonSerializer.Deserialize<JsonElement>(internalData);
        }
    }
}
