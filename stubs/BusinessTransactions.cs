// Stand-in for the maker's business transaction: keeps what it is given for its block; nothing commits one, so it opens no database transaction.
using System;

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    public class ApplicationInfo
    {
        public string ClientApplicationName { get; set; }
        public DateTime ClientApplicationDateTime { get; set; }
    }

    public class SessionInfo
    {
        public string ResponsibleUser { get; set; }
        public string LoggedCompanyCode { get; set; }
    }

    public class ProcessInfo { }

    public class BusinessTransaction : IDisposable
    {
        private readonly string purpose;
        private readonly ApplicationInfo applicationInfo;
        private readonly SessionInfo sessionInfo;
        private readonly ProcessInfo processInfo;

        public BusinessTransaction(string purpose, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo, bool flag)
        {
            this.purpose = purpose;
            this.applicationInfo = applicationInfo;
            this.sessionInfo = sessionInfo;
            this.processInfo = processInfo;
        }

        public void Dispose() { }
    }
}
