using System;
using System.Configuration;
using System.Threading;
using ExternalIntegration.ExternalIntegratorBase;

namespace ExternalIntegration.Example
{
    /// <summary>
    /// Does the host's part: starts the job once, then polls it every PollingSeconds until the
    /// process is stopped.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            var job = new IntegratorJobBase
            {
                QueryName = settings["QueryName"],
                queryToRun = settings["QueryToRun"],
                MaximumNumberOfItems = int.Parse(settings["MaximumNumberOfItems"])
            };
            job.Start();
            while (true)
            {
                job.Poll();
                Thread.Sleep(TimeSpan.FromSeconds(int.Parse(settings["PollingSeconds"])));
            }
        }
    }
}
