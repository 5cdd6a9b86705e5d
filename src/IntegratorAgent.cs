using System;
using ExternalIntegration.ExternalSystems;
using Fenlalio.CommonLibrary.Collections;
using Fenlalio.CommonLibrary.Entities;
using Fenlalio.CommonLibrary.Entities.Communications;

namespace ExternalIntegration.IntegratorAgent
{
    /// <summary>
    /// Hands one claimed item to its external system and stores how that ended.
    /// </summary>
    public class IntegratorAgent
    {
        /// <summary>
        /// Runs inside the repository context and business transaction of the caller. The item
        /// ends Executed, or Failed with the error's message, and a failure is rethrown.
        /// </summary>
        public void Integrate(long id)
        {
            var item = PlatformExternalItemItemToProcess.Repository.GetById(id);
            try
            {
                var data = PlatformExternalItemHelper.DeserializePlatformExternalItemData(item.InternalData);
                ExternalSystem.Receive(item.IntegrationName, item.OperationUniqueName, item.Id, data);
                item.State = IntegrationStateEnum.Executed;
            }
            catch (Exception ex)
            {
                item.State = IntegrationStateEnum.Failed;
                item.ErrorMessage = ex.Message;
                throw;
            }
            finally
            {
                item.IsDirty = true;
                PlatformExternalItemItemToProcess.Repository.Save(new CustomList<PlatformExternalItemItemToProcess>
                {
                    item
                });
            }
        }
    }
}
