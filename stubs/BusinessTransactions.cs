// Stand-in for the maker's business transaction: marks a block and does nothing else; nothing commits one, so it opens no database transaction.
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
        public BusinessTransaction(string purpose, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo, bool flag) { }

        public void Dispose() { }
    }
}
