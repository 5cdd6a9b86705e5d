/*
 * Groups query result rows into two lists, one for items to execute later and one for items to
 * mark as failed.
 */
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Entities.Communications;

namespace ExternalIntegration.ExternalIntegratorBase
{
    class DependenciesEvaluationResult
    {
        public CustomList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> ItemsToExecuteLater { get; set; }
        public CustomList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet> ItemsToMarkAsFailed { get; set; }

        /// <summary>
        /// Both lists start empty rather than null, so callers can add rows straight away; the
        /// public setters can still replace them.
        /// </summary>
        public DependenciesEvaluationResult()
        {
            ItemsToExecuteLater = new CustomList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet>();
            ItemsToMarkAsFailed = new CustomList<PlatformExternalItemGetNextConfiguredItemsQueryResultSet>();
        }
    }
}
