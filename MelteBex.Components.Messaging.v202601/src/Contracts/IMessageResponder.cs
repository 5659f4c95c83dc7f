/*
 * Server side: each incoming request is raised through HandleRequest, whose handlers set the
 * reply.
 */
using System;
namespace MelteBex.Components.Messaging.v202601.Contracts
{
    public interface IMessageResponder : IMessaging
    {
        event EventHandler<RequestResponseEventArgs> HandleRequest;
    }
}
