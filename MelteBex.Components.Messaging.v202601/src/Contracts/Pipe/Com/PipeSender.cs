/*
 * One-shot named-pipe client that connects, writes one UTF-8 message, reads one reply and then
 * closes and disposes its pipe, so each exchange needs a new instance. Connecting and sending come
 * first, through SendPipeMessage or its async form, and the response read must follow on the same
 * instance. The pipe is switched to message read mode so that IsMessageComplete marks where the
 * server's reply ends.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace MelteBex.Components.Messaging.v202601.Contracts.Pipe.Com
{
    public class PipeSender
    {
        public PipeSender(string pipeName, TimeSpan connectTimeout)
        {
            _connectTimeout = connectTimeout;
            // Only the name is given, so the pipe targets a server on the local machine with
            // in-out direction.
            _clientPipe = new NamedPipeClientStream(pipeName);
        }

        public bool SendPipeMessage(string message)
        {
            if (TryToConnect())
            {
                if (TryPrepareMessage(message, out byte[] bytesToSend))
                {
                    _clientPipe.Write(bytesToSend, 0, bytesToSend.Length);
                }

                // A connected send reports true even when the message was blank and nothing was
                // written.
                return true;
            }

            return false;
        }

        public bool TryToConnect()
        {
            // A zero timeout means the default from Constants: for example, 2 seconds becomes
            // Connect(2000), while Zero becomes Connect(15000).
            if (_connectTimeout != TimeSpan.Zero)
            {
                // Connect throws a TimeoutException when no server answers in time, so that
                // failure reaches the caller as an exception rather than as a false return.
                _clientPipe.Connect((int)_connectTimeout.TotalMilliseconds);
            }
            else
            {
                _clientPipe.Connect((int)Constants.Connectimeout.TotalMilliseconds);
            }

            // This must be set once connected; it makes IsMessageComplete tell where one reply
            // ends.
            _clientPipe.ReadMode = PipeTransmissionMode.Message;
            if (!_clientPipe.IsConnected)
                return false;

            return true;
        }

        private bool TryPrepareMessage(string message, out byte[] bytesToSend)
        {
            bool messageOk = true;
            bytesToSend = Array.Empty<byte>();
            // Null, empty or whitespace-only text is not sent.
            if (string.IsNullOrWhiteSpace(message))
            {
                messageOk = false;
            }

            if (messageOk)
            {
                bytesToSend = System.Text.Encoding.UTF8.GetBytes(message);
            }

            return messageOk;
        }

        private readonly NamedPipeClientStream _clientPipe;
        private readonly TimeSpan _connectTimeout;

        /// <summary>
        /// Returns empty text without reading when the pipe is not connected; otherwise it gathers
        /// 1024-byte reads until the reply message is complete and decodes them as UTF-8.
        /// </summary>
        public string GetStringResponseMessage()
        {
            if (!_clientPipe.IsConnected)
                return string.Empty;

            var buffer = new byte[1024];

            using (MemoryStream ms = new MemoryStream())
            {
                do
                {
                    int numbytes = _clientPipe.Read(buffer, 0, buffer.Length);
                    ms.Write(buffer, 0, numbytes);
                } while (!_clientPipe.IsMessageComplete);

                string response = System.Text.Encoding.UTF8.GetString(ms.ToArray());

                // Closing here ends this sender's use of the pipe, so the instance cannot carry
                // another exchange.
                _clientPipe.Close();
                _clientPipe.Dispose();

                return response;
            }
        }

        public async Task<bool> SendPipeMessageAsync(string message)
        {
            if (await TryToConnectAsync())
            {
                if (TryPrepareMessage(message, out byte[] bytesToSend))
                {
                    await _clientPipe.WriteAsync(bytesToSend, 0, bytesToSend.Length);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Async twin of TryToConnect; ConnectAsync likewise throws on timeout, which the caller
        /// sees when awaiting.
        /// </summary>
        public async Task<bool> TryToConnectAsync()
        {
            if (_connectTimeout != TimeSpan.Zero)
            {
                await _clientPipe.ConnectAsync((int)_connectTimeout.TotalMilliseconds);
            }
            else
            {
                await _clientPipe.ConnectAsync((int)Constants.Connectimeout.TotalMilliseconds);
            }

            _clientPipe.ReadMode = PipeTransmissionMode.Message;
            if (!_clientPipe.IsConnected)
                return false;

            return true;
        }

        /// <summary>
        /// Async twin of GetStringResponseMessage, with the same empty-text case, 1024-byte reads
        /// and closing of the pipe.
        /// </summary>
        public async Task<string> GetStringResponseMessageAsync()
        {
            if (!_clientPipe.IsConnected)
                return string.Empty;

            var buffer = new byte[1024];

            using (MemoryStream ms = new MemoryStream())
            {
                do
                {
                    var numbytes = await _clientPipe.ReadAsync(buffer, 0, buffer.Length);
                    await ms.WriteAsync(buffer, 0, numbytes);
                } while (!_clientPipe.IsMessageComplete);

                var response = System.Text.Encoding.UTF8.GetString(ms.ToArray());

                _clientPipe.Close();
                _clientPipe.Dispose();

                return response;
            }
        }
    }
}
