using System;
using Fenlalio.CommonLibrary.Common;

namespace Fenlalio.CommonLibrary.BusinessTransactions
{
    /// <summary>
    /// The unit of work of one thread: while it is open it is that thread's Current transaction, and
    /// on Dispose the transaction it replaced becomes current again.
    /// </summary>
    public class BusinessTransaction : IDisposable
    {
        [ThreadStatic]
        private static BusinessTransaction current;

        private readonly BusinessTransaction previous;

        public BusinessTransaction(string transactionMessageId, ApplicationInfo applicationInfo, SessionInfo sessionInfo, ProcessInfo processInfo)
        {
            TransactionMessageId = transactionMessageId;
            ApplicationInfo = applicationInfo;
            SessionInfo = sessionInfo;
            ProcessInfo = processInfo;
            previous = current;
            current = this;
        }

        public static BusinessTransaction Current => current;

        public string TransactionMessageId { get; }
        public ApplicationInfo ApplicationInfo { get; }
        public SessionInfo SessionInfo { get; }
        public ProcessInfo ProcessInfo { get; }

        public void Dispose()
        {
            current = previous;
        }
    }
}
