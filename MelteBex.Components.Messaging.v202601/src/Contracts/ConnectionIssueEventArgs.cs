/*
 * Event data pairing a request failure kind with the exception behind it, if any.
 */
using System;

namespace MelteBex.Components.Messaging.v202601.Contracts
{
    public class ConnectionIssueEventArgs : EventArgs
    {
        public ConnectionError Issue { get; }

        public Exception Exception { get; }

        public ConnectionIssueEventArgs(ConnectionError issue, Exception ex)
        {
            Issue = issue;
            Exception = ex;
        }

        /// <summary>
        /// Leaves Exception null.
        /// </summary>
        public ConnectionIssueEventArgs(ConnectionError issue)
        {
            Issue = issue;
        }
    }
}
