// Stand-in for the external systems that the agent hands an item to; none can be reached here, so it only logs what it received.
using Fenlalio.CommonLibrary.Helpers;

namespace ExternalIntegration.ExternalSystems
{
    public static class ExternalSystem
    {
        public static void Receive(string integrationName, string operationUniqueName, long id, object data)
        {
            LogHelper.Instance.Info($"External system {integrationName} received {operationUniqueName} for item id={id}.");
        }
    }
}
