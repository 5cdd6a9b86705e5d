// Stand-in for the maker's procedure profile catalogs and the integration part of their meta model.
using System.Collections.Generic;
using AlneDex.ProcurementProcedureProfile.MetaModel;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.EntitiesBase.Helpers;

namespace AlneDex.Entities.Marketplace.ProcedureProfile
{
    public class ProcedureProfileCatalog
    {
        public string UniqueName { get; set; }
        public int CatalogVersion { get; set; }
        public ProcedureProfileMetaModel MetaModel { get; set; }

        public static class Repository
        {
            /// <summary>
            /// Every catalog, its MetaModel column parsed from JSON.
            /// </summary>
            public static EntityList<ProcedureProfileCatalog> GetAll()
            {
                return RepositoryContext.Query<EntityList<ProcedureProfileCatalog>>(
                    "SELECT UniqueName, CatalogVersion, MetaModel FROM ProcedureProfileCatalog", new { });
            }
        }
    }
}

namespace AlneDex.ProcurementProcedureProfile.MetaModel
{
    public class ProcedureProfileMetaModel
    {
        public IntegrationConfiguration IntegrationConfiguration { get; set; }
    }

    public class IntegrationConfiguration
    {
        public List<Integration> Items { get; set; }
    }

    public class Integration
    {
        public string Name { get; set; }
        public List<IntegrationAction> Actions { get; set; }
    }

    public class IntegrationAction
    {
        public string UniqueName { get; set; }
        public List<ActionDependency> DependsOn { get; set; }
    }

    public class ActionDependency
    {
        public string UniqueName { get; set; }
        public string IntegrationName { get; set; }
        public bool Optional { get; set; }
    }
}
