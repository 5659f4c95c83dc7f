/*
 * Kinds of request failure that MessageRequester reports through its ConnectionIssue event.
 */
namespace MelteBex.Components.Messaging.v202601.Contracts
{
    public enum ConnectionError
    {
        Unknown,
        ErrorRequesting,
        ResponseTimeout,
        ConnectionTimeout,
        RequestResponseMismatch
    }
}
