/*
 * Address is the endpoint that requester and responder use; for the pipe classes it is the pipe
 * name.
 */
namespace MelteBex.Components.Messaging.v202601.Contracts
{
    public interface IMessaging
    {
        string Address { get; }
    }
}
