/*
 * Carries a request to handlers; Response is preset to an empty reply with the request's Id, which
 * is used if no handler replaces it.
 */
using System;
namespace MelteBex.Components.Messaging.v202601.Contracts
{
    public class RequestResponseEventArgs : EventArgs
    {
        public Message Request { get; }

        public Message Response { get; set;  }

        public RequestResponseEventArgs(Message request)
        {
            Request = request;
            Response = request.RespondEmpty();
        }
    }
}
