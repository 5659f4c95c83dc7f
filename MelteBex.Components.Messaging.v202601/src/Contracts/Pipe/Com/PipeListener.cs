using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MelteBex.Components.Messaging.v202601.Contracts.Pipe.Com
{
    /// <summary>
    /// Accepts clients on a named pipe in a background loop. Each accepted connection is handled on
    /// its own thread.
    /// </summary>
    public class PipeListener
    {
        public PipeListener(string pipeName, Func<string, string> requestHandler)
        {
            _requestHandler = requestHandler;
            _pipeName = pipeName;
            _cancelTokenSrc = new CancellationTokenSource();
        }

        public void Run()
        {
            if (!_running)
            {
                _running = true;
                _terminateHandle.Reset();
                _runningTask = Task.Run(() => ServerLoop(_cancelTokenSrc.Token));
            }
        }

        /// <summary>
        /// Blocks until the server loop exits, which is signalled by _terminateHandle. Returns at once
        /// when the loop is not running.
        /// </summary>
        public void Stop()
        {
            _running = false;
            _cancelTokenSrc.Cancel();
            _terminateHandle?.WaitOne();
        }

        bool _running = false;
        Task _runningTask;
        private Func<string, string> _requestHandler;
        private readonly CancellationTokenSource _cancelTokenSrc;

        /// <summary>
        /// async void, so all exceptions are swallowed here. The pipe is closed however the handling
        /// ends: a null response, or a handler that throws, leaves the client with no reply, and its
        /// read returns at once.
        /// </summary>
        async void ProcessClientThread(object o)
        {
            try
            {
                switch (o)
                {
                    case NamedPipeServerStream pipe:
                    using (pipe)
                    {
                        var msg = GetReceivedMessage(pipe);

                        var responseString = _requestHandler(msg);

                        var responseBytes = responseString == null ? null : Encoding.UTF8.GetBytes(responseString);

                        // Write response if any
                        if (responseBytes != null)
                        {
                            await pipe.WriteAsync(responseBytes, 0, responseBytes.Length);
                        }

                        pipe.Close();
                        break;
                    }
                }
            }
            catch
            {
            }
        }

        async Task ProcessNextClient(CancellationToken cancelToken)
        {
            NamedPipeServerStream pipeStream = null;
            try
            {
                pipeStream = _nextPipe ?? NewServerStream();
                _nextPipe = null;

                await pipeStream.WaitForConnectionAsync(cancelToken).ConfigureAwait(false);

                // A connection accepted during cancellation is closed unhandled.
                if (cancelToken.IsCancellationRequested)
                {
                    pipeStream.Dispose();
                    return;
                }

                // The next instance listens before this client is answered, so a client that follows
                // at once never finds the name without a listener (under Wine its wait then fails).
                _nextPipe = NewServerStream();
                var thread = new Thread(ProcessClientThread);
                thread.Start(pipeStream);

            }
            catch (IOException)
            {
                if (pipeStream?.IsConnected == true)
                    pipeStream.Disconnect();
                pipeStream?.Dispose();
            }
            catch (OperationCanceledException)
            {
                pipeStream?.Dispose();
            }
        }

        private readonly string _pipeName = "";

        NamedPipeServerStream _nextPipe;

        // Message mode lets the reader use IsMessageComplete to find the end of a request.
        // Up to 254 server instances may share the name.
        NamedPipeServerStream NewServerStream() => new NamedPipeServerStream(this._pipeName, PipeDirection.InOut, 254, PipeTransmissionMode.Message, PipeOptions.Asynchronous);

        // Set while no loop runs, so a Stop without a Run, or a second Stop, does not block.
        private readonly EventWaitHandle _terminateHandle = new EventWaitHandle(true, EventResetMode.ManualReset);

        async Task ServerLoop(CancellationToken cancelToken)
        {
            try
            {
                while (!cancelToken.IsCancellationRequested)
                {
                    await ProcessNextClient(cancelToken).ConfigureAwait(false);
                }
            }
            finally
            {
                _nextPipe?.Dispose();
                // Set in finally, so Stop is released even when the loop ends with an exception.
                _terminateHandle.Set();
            }
        }

        /// <summary>
        /// Reads 4 KB chunks until the pipe reports the end of the message. For example, a
        /// 9000-byte message takes three reads.
        /// </summary>
        string GetReceivedMessage(NamedPipeServerStream pipeStream)
        {
            string response = null;

            using (var ms = new MemoryStream())
            {
                int bufferSize = 4096;
                byte[] buffer = new byte[bufferSize];
                do
                {
                    int numBytesRead = pipeStream.Read(buffer, 0, buffer.Length);
                    ms.Write(buffer, 0, numBytesRead);

                } while (!pipeStream.IsMessageComplete);

                response = Encoding.UTF8.GetString(ms.ToArray());
            }

            return response;
        }
    }
}
