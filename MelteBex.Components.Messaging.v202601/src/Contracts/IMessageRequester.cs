/*
 * Client side of the exchange: Request sends a value to a named target, and the generic form also
 * hands back the reply's value as T.
 */
using System;
namespace MelteBex.Components.Messaging.v202601.Contracts
{
    public interface IMessageRequester : IMessaging
    {
        event EventHandler<ConnectionIssueEventArgs> ConnectionIssue;

        T Request<T>(string target, object value = null);

        void Request(string target, object value = null);
    }
}
