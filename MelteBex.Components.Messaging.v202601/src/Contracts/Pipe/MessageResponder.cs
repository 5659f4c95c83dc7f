/*
 * Server end of the exchange: the constructor starts a PipeListener on a name made unique by a
 * GUID. Each request text is deserialized and passed to the HandleRequest handlers, and their
 * reply is serialized back. Dispose stops the listener and blocks until its loop has ended.
 */
using System;
using MelteBex.Components.Messaging.v202601.Contracts;
using MelteBex.Components.Messaging.v202601.Contracts.Pipe.Com;

namespace MelteBex.Components.Messaging.v202601.Contracts.Pipe
{
    public class MessageResponder : IMessageResponder, IDisposable
    {
        #region Public Events
        public event EventHandler<ConnectionIssueEventArgs> ConnectionIssue = delegate { };
        public event EventHandler<RequestResponseEventArgs> HandleRequest = delegate { };
        #endregion

        #region Public Properties
        public string Address { get; private set; }
        #endregion

        #region private members
        private PipeListener _listener;
        #endregion

        #region Public Members
        public MessageResponder(string pipePrefix)
        {
            // For example, the prefix "RepositoryPipe" gives "RepositoryPipe_" plus a new GUID, so
            // requesters must be told Address to reach this responder.
            this.Address = pipePrefix + "_" + Guid.NewGuid().ToString();

            _listener = new PipeListener(this.Address, PipeRequestHandler);

            _listener.Run();
        }

        protected Message OnHandleRequest(Message request)
        {
            var requestResponseEventArgs = new RequestResponseEventArgs(request);

            // Handlers share one args object; whichever sets Response last decides the reply.
            HandleRequest(this, requestResponseEventArgs);

            return requestResponseEventArgs.Response;
        }
        
        #endregion

        #region Private Members
        private string PipeRequestHandler(string requestString)
        {
            // 1. Incoming message
            Message requestToHandle = null;
            Message response = null;
            try
            {
                requestToHandle = Message.Deserialize(requestString);

                // 2. Handling content
                response =  OnHandleRequest(requestToHandle);
            }
            catch (Exception e)
            {
                // Text that does not deserialize leaves no request, so null is returned and the
                // listener writes no reply; a failing handler yields an Error reply carrying the
                // exception.
                response = requestToHandle  == null ? null : requestToHandle.RespondWith(e);
            }

            // 3. Create and return response
            return response?.Serialize();
        }
        #endregion

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
