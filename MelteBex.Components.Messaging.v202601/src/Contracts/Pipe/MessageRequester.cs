/*
 * Client that sends one request over a named pipe and waits for the reply. RequestInternal
 * serializes the Message and runs the PipeSender exchange on a Nito AsyncContext, so the calling
 * thread blocks until the exchange ends; it then checks the reply's Id against the request's.
 * Failures are logged and raised through ConnectionIssue rather than thrown, and the caller then
 * gets a null reply or default(T).
 */
using System;
using MelteBex.Components.Messaging.v202601.Contracts;
using MelteBex.Components.Messaging.v202601.Contracts.Pipe.Com;
using MelteBex.Components.MessagingFramework.v202601.Contracts;

namespace MelteBex.Components.Messaging.v202601.Contracts.Pipe
{
    public class MessageRequester : IMessageRequester
    {
        #region Public Events
        /// <summary>
        /// Starting with an empty delegate lets OnConnectionIssue raise the event when there are no
        /// subscribers.
        /// </summary>
        public event EventHandler<ConnectionIssueEventArgs> ConnectionIssue = delegate { };
        #endregion

        #region Public Properties
        public string Address { get; private set; }
        #endregion

        #region private members
        TimeSpan _connectTimeout;
        #endregion

        #region Public Members
        /// <summary>
        /// A zero connect timeout makes PipeSender use Constants.Connectimeout.
        /// </summary>
        public MessageRequester(string pipeName)
            : this(pipeName, TimeSpan.Zero)
        {
        }

        public MessageRequester(string pipeName, TimeSpan connectTimeout)
        {
            _connectTimeout = connectTimeout;
            this.Address = pipeName;
            FileLogger.AddLogEntry($"pipeName={pipeName}, connectTimeout={_connectTimeout}");
        }

        public void Request(string target, object value = null)
        {
            RequestInternal(Message.Request(target, value));
        }

        public T Request<T>(string target, object value = null)
        {
            var response = RequestInternal(Message.Request(target, value));
            // With no reply, ValueAs gives default(T); for an Error reply it casts the JsonElement
            // Value without converting it, so default(T) comes back unless T can hold a
            // JsonElement.
            return response.ValueAs<T>();
        }
        #endregion

        #region Private Members
        private Message RequestInternal(Message request)
        {
            Message response = null;

            bool finished = false;

            ThreadingExtensions.RunOnAsyncContext(async () =>
            {
                // A new PipeSender is made per request, because it disposes its pipe after reading
                // the reply.
                PipeSender sender = new PipeSender(this.Address, _connectTimeout);

                var messageSend = request.Serialize();

                bool connected = await sender.SendPipeMessageAsync(messageSend);

                if (connected)
                {
                    string responseString = await sender.GetStringResponseMessageAsync();

                    try
                    {
                        response = Message.Deserialize(responseString);

                        // A mismatched reply is reported but is still returned to the caller.
                        if (response.Id != request.Id)
                        {
                            OnConnectionIssue(ConnectionError.RequestResponseMismatch,
                                new FormatException(
                                    $"Response not matching Request.\r\n Request: '{request}'\r\n Response: '{response}'"));
                        }
                    }
                    catch (Exception e)
                    {
                        // Reached when the reply text is not valid JSON for a Message, for example
                        // empty text when the responder wrote nothing and closed the pipe.
                        FileLogger.AddLogEntry($"{request.Type} ({request.Target}) - Deserialize error '{e}'.\nmessageSend: '{messageSend}'\nresponseString: {responseString}");
                        OnConnectionIssue(ConnectionError.ErrorRequesting, e);
                    }
                }
                else
                {
                    OnConnectionIssue(ConnectionError.ConnectionTimeout);
                }

                // This is set only at the end, so it stays false when an exception, such as a
                // connect timeout, ends the block early; that case reports ErrorRequesting in the
                // handler below and then ResponseTimeout.
                finished = true;
            }, ex =>
            {
                OnConnectionIssue(ConnectionError.ErrorRequesting, ex);
            });

            if (!finished)
            {
                OnConnectionIssue(ConnectionError.ResponseTimeout);
            }

            return response;
        }

        private void OnConnectionIssue(ConnectionError error, Exception ex = null)
        {
            FileLogger.AddLogEntry($"OnConnectionIssue-{error}: {ex}");
            ConnectionIssue(this, new ConnectionIssueEventArgs(error, ex));
        }
        #endregion
    }
}
