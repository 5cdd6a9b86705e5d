/*
 * Claims queued platform external items, decides from catalog dependency rules which may run now,
 * marks the claimed ones as executing under this machine and service name, and passes each one to
 * the integrator agent. GetNextItems makes two paging passes through GetItems, first with
 * queryToRun and then with QueryName, inside one lock, one repository context and one business
 * transaction. GetItems calls CheckDependencies to hold back or fail items whose prerequisite
 * actions have not run. The executor name comes from GetCompleteServiceName, which joins the
 * machine name with the static CurrentServiceName that StartJob reads from WMI; it is written onto
 * claimed items and passed to InitialRecoverItems' retry call. The catalog list is loaded once and
 * shared by all instances through a static field.
 */
using ExternalIntegration.IntegratorAgent;
using System.Linq;
using AlneDex.ProcurementProcedureProfile.MetaModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Management;
using System.Text;
using Fenlalio.CommonLibrary.BusinessTransactions;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Common;
using Fenlalio.CommonLibrary.EntitiesBase.Helpers;
using Fenlalio.CommonLibrary.Entities.Communications;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Helpers;
using Fenlalio.CommonLibrary.WindowsServicesBase.Jobs;
using AlneDex.Entities.Marketplace.ProcedureProfile;

namespace ExternalIntegration.ExternalIntegratorBase
{
    /// <summary>
    /// The overrides below give the base pooled job its start-up, recovery, fetch and execute
    /// steps. The generic argument is the row type returned by the fetch queries and passed to
    /// ExecuteItem.
    /// </summary>
    public class IntegratorJobBase : SelfMonitoringPooledAgentJob<PlatformExternalItemGetNextConfiguredItemsQueryResultSet>
    {
        /// <summary>
        /// Static, so every job instance in the process shares it. SetCurrentServiceName writes it,
        /// and GetCompleteServiceName reads it each time it builds the executor name. While it is
        /// null, string.Format renders it as empty, which gives names such as "HOST1.".
        /// </summary>
        public static string CurrentServiceName;

        /// <summary>
        /// Guards only the lazy first load of PPCs in CheckDependencies; reads of the loaded list
        /// happen outside the lock.
        /// </summary>
        private static object PPCsLockObject = new object();
        /// <summary>
        /// Holds every procedure profile catalog. It is assigned only while null, so after the
        /// first load, catalogs added later are not seen by this process.
        /// </summary>
        private static EntityList<ProcedureProfileCatalog> PPCs;

        /// <summary>
        /// Turns on the verbose Info logs written by the Log helpers below; when it is false they
        /// build nothing.
        /// </summary>
        private static bool extraLogging = false;

        /// <summary>
        /// Machine name and service name joined by a dot, so "HOST1" and "IntegratorSvc" give
        /// "HOST1.IntegratorSvc".
        /// </summary>
        private string completeServiceNameFormat = "{0}.{1}";

        /// <summary>
        /// Name of the query run in the first paging pass of GetNextItems; the second pass uses
        /// QueryName instead.
        /// </summary>
        public string queryToRun { get; set; }

        /// <summary>
        /// Finds the Windows service hosted by this process through WMI and stores its name in
        /// CurrentServiceName. If no service matches, for example when the process is not hosted as
        /// a service, the field keeps its previous value. If several match, the last one returned
        /// wins.
        /// </summary>
        private static void SetCurrentServiceName()
        {
            var pid = Process.GetCurrentProcess().Id;
            // The process id is an integer, so concatenating it into the WQL text keeps the query
            // well formed.
            var query = "SELECT * FROM Win32_Service " +
                        "where ProcessId = " + pid;

            using var searcher = new ManagementObjectSearcher(query);
            if (searcher != null)
            {
                using var services = searcher.Get();
                foreach (ManagementObject service in services)
                {
                    CurrentServiceName = service["Name"].ToString();
                    // Each ManagementObject is disposed as soon as its name is read; the
                    // collection and the searcher are disposed by the using declarations when the
                    // method ends.
                    service.Dispose();

                }
            }
        }

        /// <summary>
        /// Starts the base job first and then resolves the service name. A failure in either is
        /// logged and not rethrown, so CurrentServiceName may stay unset.
        /// </summary>
        protected override void StartJob()
        {
            try
            {
                base.StartJob();
                SetCurrentServiceName();
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error(ex.GetAllMessagesAndStackTrace());
            }
        }

        /// <summary>
        /// Nothing to do here.
        /// </summary>
        protected override void RecoverItems(){ }

        /// <summary>
        /// Passes this executor's name to PlatformExternalItemRetryItemsByExecutor inside its own
        /// repository context and system-user business transaction. Errors are only logged.
        /// </summary>
        protected override void InitialRecoverItems()
        {
            try
            {
                using (new RepositoryContext())
                {
                    // The purpose string labels the business transaction. The same context,
                    // application info and system session pattern is repeated in GetNextItems and
                    // ExecuteItem.
                    const string purpose = "ExternalIntegration.ExternalIntegrator.PooledIntegratorJob.RetryItemsByExecutor";
                    var appInfo = new ApplicationInfo
                    {
                        ClientApplicationName = CommonSettings.ApplicationName,
                        ClientApplicationDateTime = DateTime.UtcNow,
                    };
                    var sessionInfo = new SessionInfo
                    {
                        ResponsibleUser = CommonSettings.SystemUserCode,
                        LoggedCompanyCode = CommonSettings.SystemCompanyCode
                    };
                    using (new BusinessTransaction(purpose, appInfo, sessionInfo, new ProcessInfo(), false))
                    {
                        // GetCompleteServiceName reads CurrentServiceName, so the name sent here
                        // depends on StartJob having resolved the service before this runs.
                        PlatformExternalItem.Repository.PlatformExternalItemRetryItemsByExecutor(GetCompleteServiceName());
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Instance.Error(ex.GetAllMessagesAndStackTrace());
            }
        }

        /// <summary>
        /// Wraps a paging window as the StartIdx and EndIdx parameters of the fetch queries,
        /// widened to Int64. GetItems moves the window by the page size, so a first window of (1,
        /// 5) is followed by (6, 10).
        /// </summary>
        public RepositoryParameterCollection GetNewParameters(int startIndex, int endIndex)
        {
            var parameters = new RepositoryParameterCollection();
            parameters.AddInParameter("StartIdx", DbType.Int64, startIndex);
            parameters.AddInParameter("EndIdx", DbType.Int64, endIndex);
            return parameters;
        }

        /// <summary>
        /// Claims up to maximumNumberOfItems items in two passes and returns them already marked as
        /// executing. Everything runs under a lock on the PlatformExternalItem type, so inside this
        /// process only one job instance fetches and claims rows at a time.
        /// </summary>
        protected override IList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> GetNextItems(int maximumNumberOfItems)
        {

            var finalItems = new PagedList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet>();

            lock (typeof(PlatformExternalItem))
            {
                using (new RepositoryContext())
                {
                    const string purpose = "ExternalIntegration.ExternalIntegrator.PooledIntegratorJob.GetItemsToProcess";
                    var appInfo = new ApplicationInfo
                    {
                        ClientApplicationName = CommonSettings.ApplicationName,
                        ClientApplicationDateTime = DateTime.UtcNow,
                    };
                    var sessionInfo = new SessionInfo
                    {
                        ResponsibleUser = CommonSettings.SystemUserCode,
                        LoggedCompanyCode = CommonSettings.SystemCompanyCode
                    };
                    using (new BusinessTransaction(purpose, appInfo, sessionInfo, new ProcessInfo(), false))
                    {
                        // Integer division gives the first pass half the budget, rounded down, so
                        // 9 gives 4.
                        var halfNumberOfItems = maximumNumberOfItems / 2;

                        //Search for those connected to companies
                        var startIndex = 1;
                        var endIndex = halfNumberOfItems;
                        var searchItems = true;
                        // startIndex, endIndex and searchItems are passed by ref and changed as
                        // GetItems pages, which is why they are reset before the second pass.
                        GetItems(queryToRun, halfNumberOfItems, finalItems, ref startIndex, ref endIndex, ref searchItems);

                        //Search for those that are not connected to companies
                        halfNumberOfItems = maximumNumberOfItems - finalItems.Count;
                        startIndex = 1;
                        endIndex = halfNumberOfItems;
                        searchItems = true;
                        GetItems(QueryName, halfNumberOfItems, finalItems, ref startIndex, ref endIndex, ref searchItems);

                        // Logs the combined result of both passes, only when extraLogging is on.
                        LogItemsToProcess(finalItems);
                    }
                }
            }
            return finalItems;
        }

        /// <summary>
        /// Reads page after page until something has been claimed into finalItems, a page comes
        /// back empty or a read fails. Because finalItems is shared between both passes, a second
        /// pass stops after its first page whenever the first pass already claimed items.
        /// </summary>
        private void GetItems(string queryToExecute, int queryMaximumNumberOfItems, PagedList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> finalItems, ref int startIndex, ref int endIndex, ref bool searchItems)
        {
            // Reassigned on every iteration, and set to null after a failed read.
            PagedList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> items = null;
            while (searchItems)
            {
                try
                {
                    // A failed read is logged and ends the search.
                    items = PlatformExternalItem.Repository.GetCustomList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet>(GetNewParameters(startIndex, endIndex), queryToExecute, true);
                }
                catch (Exception ex)
                {
                    items = null;
                    LogHelper.Instance.Error(ex.GetAllMessagesAndStackTrace());
                }

                // A null or empty page ends this pass.
                if (items != null && items.Count > 0)
                {
                    LogItemsFromQuery(startIndex, endIndex, queryMaximumNumberOfItems, items);
                    // Only the first row of the page is checked. If its InternalData contains
                    // "GENERATE", dependency checks are skipped for the whole page and every row
                    // goes straight to claiming.
                    if (!items[0].InternalData.Contains("GENERATE"))
                    {
                        var dependentItemsJudgement = CheckDependencies(items);

                        if (dependentItemsJudgement.ItemsToExecuteLater.Any())
                        {
                            LogItemsToExecuteLater(dependentItemsJudgement.ItemsToExecuteLater);
                            // Rows held back are removed from this page, so in this call they are
                            // neither saved nor claimed.
                            dependentItemsJudgement.ItemsToExecuteLater.ForEach(inList => items.Remove(inList));
                        }

                        if (dependentItemsJudgement.ItemsToMarkAsFailed.Any())
                        {
                            LogItemsToMarkAsFailed(dependentItemsJudgement.ItemsToMarkAsFailed);

                            // CheckDependencies also put every row in ItemsToMarkAsFailed into
                            // ItemsToExecuteLater, so each one has already left the page and is
                            // only saved here with state Failed.
                            foreach (var failedItem in dependentItemsJudgement.ItemsToMarkAsFailed)
                            {
                                failedItem.State = IntegrationStateEnum.Failed;
                                failedItem.ExecutedBy = GetCompleteServiceName();
                                // State and ExecutedBy are set before the copy because
                                // GetPlatformExternalItemItemToProcess copies them into the saved
                                // record.
                                var itemToProcess = GetPlatformExternalItemItemToProcess(failedItem);
                                itemToProcess.IsDirty = true;

                                // A failed save is ignored; the row stays out of the page either
                                // way.
                                try
                                {
                                    PlatformExternalItemItemToProcess.Repository.Save(new CustomList<PlatformExternalItemItemToProcess>
                                {
                                    itemToProcess
                                });
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }

                    if (items != null && items.Count > 0)
                    {
                        foreach (var item in items)
                        {
                            PlatformExternalItemHelper.DeserializePlatformExternalItemData(item.InternalData);

                            //Update State
                            item.State = IntegrationStateEnum.Executing;
                            item.ExecutedBy = GetCompleteServiceName();
                            var itemSaved = false;
                            try
                            {
                                // Rows with Synchronization 0 are saved as a whole record through
                                // the ItemToProcess repository. Any other value goes through the
                                // singleton state update, which receives the VersionNumber read
                                // with the row.
                                if (item.Synchronization == 0)
                                {
                                    //Save the Platform External Item, passing all data retrieved from the original item, but changing the State to executing.
                                    //Save in ItemToProcess Repository
                                    var itemToProcess = GetPlatformExternalItemItemToProcess(item);
                                    itemToProcess.IsDirty = true;

                                    PlatformExternalItemItemToProcess.Repository.Save(new CustomList<PlatformExternalItemItemToProcess>
                                    {
                                        itemToProcess
                                    });
                                }
                                else
                                {
                                    PlatformExternalItem.Repository.PlatformExternalItemUpdateStateSingleton(item.Id, item.CatalogName, item.CatalogVersion, item.OperationUniqueName,
                                    item.IntegrationName, item.State, item.VersionNumber, item.ExecutedBy);
                                }

                                // Reached only if the save or update did not throw.
                                itemSaved = true;
                            }
                            catch (Exception)
                            {

                            }

                            // Only rows whose executing state was stored are returned. A row whose
                            // save threw is dropped from this call, even though its in-memory
                            // State was already changed to Executing.
                            if (itemSaved)
                            {
                                finalItems.Add(item);
                            }
                        }
                    }
                    // finalItems also holds rows claimed by an earlier pass, so the loop stops as
                    // soon as anything at all has been claimed. Otherwise the window slides by one
                    // page, so a page size of 5 moves (1, 5) to (6, 10), skipping a page whose
                    // rows were all held back or failed to save.
                    if (finalItems.Count > 0)
                    {
                        searchItems = false;
                    }
                    else
                    {
                        startIndex += queryMaximumNumberOfItems;
                        endIndex += queryMaximumNumberOfItems;
                    }
                }
                else
                {
                    searchItems = false;
                }
            }
        }

        /// <summary>
        /// Copies the query row, field by field, into the entity that the ItemToProcess repository
        /// saves. Callers set IsDirty on the result before saving it.
        /// </summary>
        private PlatformExternalItemItemToProcess GetPlatformExternalItemItemToProcess(PlatformExternalItemGetNextConfiguredItemsQueryResultSet item)
        {
            return new PlatformExternalItemItemToProcess
            {
                CatalogName = item.CatalogName,
                CatalogVersion = item.CatalogVersion,
                CompanyCode = item.CompanyCode,
                ContextData = item.ContextData,
                ErrorMessage = item.ErrorMessage,
                ExecutedBy = item.ExecutedBy,
                Id = item.Id,
                IntegrationName = item.IntegrationName,
                InternalData = item.InternalData,
                InternalIdentifier = item.InternalIdentifier,
                OperationUniqueName = item.OperationUniqueName,
                RetryCounter = item.RetryCounter,
                State = item.State,
                UserCode = item.UserCode,
                VersionNumber = item.VersionNumber
            };
        }

        /// <summary>
        /// Sorts a page into rows to run later and rows to fail, judged by their prerequisite
        /// actions. Rows are grouped by InternalIdentifier, and each group's catalog is found from
        /// its first row's CatalogName and CatalogVersion, so every row of one identifier is
        /// treated as belonging to that catalog. A row in neither list may run now; a null or empty
        /// list returns two empty lists.
        /// </summary>
        private static DependenciesEvaluationResult CheckDependencies(PagedList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> list)
        {
            lock (PPCsLockObject)
            {
                if (PPCs == null)
                {
                    PPCs = ProcedureProfileCatalog.Repository.GetAll();
                }
            }

            var retVal = new DependenciesEvaluationResult();

            if (list != null && list.Count > 0)
            {
                //Gets only one of each Integration
                var integrations = list.GroupBy(inList => inList.InternalIdentifier, (key, group) => new
                    { key, Items = group.ToList() });


                foreach (var integration in integrations)
                {
                    // The catalog match compares UniqueName with String.Equals, which is case
                    // sensitive, and needs the exact CatalogVersion.
                    var ppc = PPCs.FirstOrDefault(ppcInList => ppcInList.UniqueName.Equals(integration.Items[0].CatalogName) && ppcInList.CatalogVersion == integration.Items[0].CatalogVersion);
                    if (ppc == null)
                    {
                        //Means that we are dealing with an internal integration, that don't need a PP and it's actions to work
                        //So, it can't have dependencies (with catalogs) to be checked
                        foreach (var item in integration.Items)
                        {
                            // Without a catalog, the only prerequisite is the single operation
                            // named in DependentOf, looked up among the platform items with the
                            // same InternalIdentifier and IntegrationName.
                            if (!string.IsNullOrEmpty(item.DependentOf))
                            {
                                var affectedItems = PlatformExternalItem.Repository.GetByInternalIdentifier(item.InternalIdentifier, item.IntegrationName);
                                // If several stored items share that operation name, the first one
                                // returned by the repository is used.
                                var affectedItem = affectedItems.FirstOrDefault(inList => inList.OperationUniqueName == item.DependentOf);
                                //If a dependent item doesn't exists, it only means that the order of the items doesn't core with the correct ones
                                //so, we just need to wait to have the correct one to process it
                                if (affectedItem == null)
                                    retVal.ItemsToExecuteLater.Add(item);
                                else if (affectedItem.State != IntegrationStateEnum.Executed && affectedItem.State != IntegrationStateEnum.ManualExecute)
                                    //If the dependent item was found, we only add it if it's state is different of Executed and ManualExecution
                                    retVal.ItemsToExecuteLater.Add(item);

                                //If the affected item status is failed, then this item needs to be marked as failed, since it will never be processed
                                if (affectedItem?.State == IntegrationStateEnum.Failed)
                                    retVal.ItemsToMarkAsFailed.Add(item);
                            }
                        }
                    }
                    else
                    {
                        // A row whose integration is not configured in the catalog's meta model,
                        // or whose action has no DependsOn entries, gets no entry in either list
                        // and may run now.
                        var procedureProfile = ppc.MetaModel;
                        if (procedureProfile.IntegrationConfiguration != null &&
                            procedureProfile.IntegrationConfiguration.Items.Count > 0)
                        {
                            foreach (var item in integration.Items)
                            {
                                // Integration names match without regard to case, through a
                                // lower-invariant comparison, while action names must match
                                // exactly.
                                var integrationToVerify = procedureProfile.IntegrationConfiguration.Items.FirstOrDefault(i => i.Name.ToLowerInvariant().CompareTo(item.IntegrationName.ToLowerInvariant()) == 0 && i.Actions.Exists(a => a.UniqueName == item.OperationUniqueName && a.DependsOn != null && a.DependsOn.Count > 0));
                                if (integrationToVerify != null)
                                {
                                    var executable = true;
                                    var failed = false;
                                    var currentAction = integrationToVerify.Actions.FirstOrDefault(inList => inList.UniqueName == item.OperationUniqueName);
                                    foreach (var dependentAction in currentAction.DependsOn)
                                    {
                                        // A prerequisite that is in this same page for the same
                                        // identifier has not run yet, so the row must wait
                                        // whatever that prerequisite's state.
                                        var dependencyInPage = integration.Items.FirstOrDefault(inList => inList.OperationUniqueName == dependentAction.UniqueName);
                                        if (dependencyInPage == null)
                                        {
                                            //Query platform for items, because this can dependent on previous itens on process
                                            var iname = dependentAction.IntegrationName;
                                            // A dependency without its own IntegrationName is
                                            // looked up under the row's integration.
                                            if (string.IsNullOrEmpty(iname))
                                                iname = item.IntegrationName;
                                            var itemsPlatform = PlatformExternalItem.Repository.GetByInternalIdentifier(item.InternalIdentifier, iname);
                                            LogProcedureActions(item.InternalIdentifier, iname, itemsPlatform);
                                            // When the history holds several items for the
                                            // prerequisite, the one with the highest Id is taken
                                            // as its latest run.
                                            var itemPlatform = itemsPlatform.OrderByDescending(inlist => inlist.Id).FirstOrDefault(inList => inList.OperationUniqueName == dependentAction.UniqueName);
                                            // A required prerequisite with no history blocks the
                                            // row, and the loop stops at the first one. If action
                                            // B depends on required action A and no item for A
                                            // exists yet, B goes to ItemsToExecuteLater.
                                            if (itemPlatform == null && !dependentAction.Optional)
                                            {
                                                executable = false;
                                                break;
                                            }
                                            else if ((itemPlatform == null && dependentAction.Optional) ||
                                                     (itemPlatform.State == IntegrationStateEnum.Executed || itemPlatform.State == IntegrationStateEnum.ManualExecute))
                                            {
                                                //PlatformExternalItem dependent of actions that are optional will not block the execution of the action
                                            }
                                            else
                                            {
                                                // Any other state of the prerequisite, such as
                                                // Executing or Failed, holds the row back.
                                                executable = false;
                                            }

                                            //If the affected item status is failed, then this item needs to be marked as failed, since it will never be processed
                                            if (itemPlatform != null && !dependentAction.Optional && itemPlatform.State == IntegrationStateEnum.Failed)
                                                failed = true;
                                        }
                                        else
                                        {
                                            executable = false;
                                        }
                                    }
                                    // A row can land in both lists. GetItems relies on this: it
                                    // removes the row from the page as a later row, then saves it
                                    // as failed.
                                    if (!executable)
                                        retVal.ItemsToExecuteLater.Add(item);
                                    if (failed)
                                        retVal.ItemsToMarkAsFailed.Add(item);
                                }
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Pooled Processing process to execute the item part that involves external systems calling
        /// </summary>
        /// <param name="item"></param>
        protected override void ExecuteItem(PlatformExternalItemGetNextConfiguredItemsQueryResultSet item)
        {
            // Runs one claimed item through the integrator agent inside its own repository context
            // and business transaction, passing only the item's Id.
            LogHelper.Instance.Info($"Start processing item id={item.Id}.");
            try
            {
                var integrator = new IntegratorAgent.IntegratorAgent();
                using (new RepositoryContext())
                {
                    const string purpose = "ExternalIntegration.ExternalIntegrator.PooledIntegratorJob.ExecuteItem";
                    var appInfo = new ApplicationInfo
                    {
                        ClientApplicationName = CommonSettings.ApplicationName,
                        ClientApplicationDateTime = DateTime.UtcNow,
                    };
                    var sessionInfo = new SessionInfo
                    {
                        ResponsibleUser = CommonSettings.SystemUserCode,
                        LoggedCompanyCode = CommonSettings.SystemCompanyCode
                    };
                    using (new BusinessTransaction(purpose, appInfo, sessionInfo, new ProcessInfo(), false))
                    {
                        integrator.Integrate(item.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                // The item Id is attached to the exception's Data under the PlatformExternalItem
                // type name, so the logged and rethrown exception identifies the failed item.
                ex.Data.Add(typeof(PlatformExternalItem).FullName, item.Id);
                LogHelper.Instance.Error(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the executor name stored in ExecutedBy on claimed and failed rows and sent to the
        /// retry-by-executor call.
        /// </summary>
        private string GetCompleteServiceName()
        {
            return string.Format(completeServiceNameFormat, Environment.MachineName, CurrentServiceName);
        }

        /// <summary>
        /// Writes the paging window and the rows of one page, only when extraLogging is on.
        /// </summary>
        private void LogItemsFromQuery(int startIndex, int endIndex, int maximumNumberOfItems, PagedList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> items)
        {
            if (extraLogging)
            {
                var builder = new StringBuilder();
                builder.AppendLine(LogSearchParameters(startIndex, endIndex, maximumNumberOfItems));
                builder.AppendLine("Items received from Query:");
                builder.Append(ItemLogger(items));
                LogHelper.Instance.Info(builder.ToString());
            }
        }

        /// <summary>
        /// Lists the platform history fetched for a prerequisite lookup, numbering rows from 1 with
        /// their Id and State.
        /// </summary>
        private static void LogProcedureActions(string internalIdentifier, string integrationName, CustomList<PlatformExternalItem> items)
        {
            if (extraLogging)
            {
                var i = 1;
                var builder = new StringBuilder();
                builder.AppendLine(LogSearchParametersProcedureActions(internalIdentifier, integrationName));
                builder.AppendLine("Items received from Query:");
                foreach (var item in items)
                {
                    builder.Append("  Item ");
                    builder.Append(i);
                    builder.Append(" - Id=");
                    builder.Append(item.Id);
                    builder.Append(", State=");
                    builder.Append(item.State);
                    builder.AppendLine(".");
                    i++;
                }
                LogHelper.Instance.Info(builder.ToString());
            }
        }

        /// <summary>
        /// Lists the rows held back by CheckDependencies, only when extraLogging is on.
        /// </summary>
        private void LogItemsToExecuteLater(CustomList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> items)
        {
            if (extraLogging)
            {
                var builder = new StringBuilder();
                builder.AppendLine("Items to execute later:");
                builder.Append(ItemLogger(items));
                LogHelper.Instance.Info(builder.ToString());
            }
        }

        /// <summary>
        /// Lists the rows about to be saved as Failed, only when extraLogging is on.
        /// </summary>
        private void LogItemsToMarkAsFailed(CustomList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> items)
        {
            if (extraLogging)
            {
                var builder = new StringBuilder();
                builder.AppendLine("Items to mark as failed:");
                builder.Append(ItemLogger(items));
                LogHelper.Instance.Info(builder.ToString());
            }
        }

        /// <summary>
        /// Lists the rows returned to the base job, only when extraLogging is on.
        /// </summary>
        private void LogItemsToProcess(PagedList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> items)
        {
            if (extraLogging)
            {
                var builder = new StringBuilder();
                builder.AppendLine("Items to process:");
                builder.Append(ItemLogger(items));
                LogHelper.Instance.Info(builder.ToString());
            }
        }

        /// <summary>
        /// Formats the paging window as an indented block with one value per line, for
        /// LogItemsFromQuery.
        /// </summary>
        private string LogSearchParameters(int startIndex, int endIndex, int maximumNumberOfItems)
        {
            var builder = new StringBuilder();
            builder.AppendLine("Search parameters:");
            builder.Append("  StartIndex = ");
            builder.Append(startIndex);
            builder.AppendLine(".");
            builder.Append("  EndIndex = ");
            builder.Append(endIndex);
            builder.AppendLine(".");
            builder.Append("  MaximumNumberOfItems = ");
            builder.Append(maximumNumberOfItems);
            builder.AppendLine(".");
            return builder.ToString();
        }
        /// <summary>
        /// Formats the identifier and integration name of a prerequisite lookup for
        /// LogProcedureActions.
        /// </summary>
        private static string LogSearchParametersProcedureActions(string internalIdentifier, string integrationName)
        {
            var builder = new StringBuilder();
            builder.AppendLine("Search parameters:");
            builder.Append("  InternalIdentifier = ");
            builder.Append(internalIdentifier);
            builder.AppendLine(".");
            builder.Append("  IntegrationName = ");
            builder.Append(integrationName);
            builder.AppendLine(".");
            return builder.ToString();
        }

        /// <summary>
        /// Numbers rows from 1, one line each with its Id and State, such as "  Item 1 - Id=42,
        /// State=Executing.".
        /// </summary>
        private string ItemLogger(IEnumerable<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> items)
        {
            var i = 1;
            var builder = new StringBuilder();
            foreach (var item in items)
            {
                builder.Append("  Item ");
                builder.Append(i);
                builder.Append(" - Id=");
                builder.Append(item.Id);
                builder.Append(", State=");
                builder.Append(item.State);
                builder.AppendLine(".");
                i++;
            }
            return builder.ToString();
        }
    }
}
