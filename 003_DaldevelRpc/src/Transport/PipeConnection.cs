/*
 * BaseConnection transport over a local named pipe. It is built either by connecting to a pipe
 * name or by wrapping an already connected pipe. Writes go straight to the pipe under a lock. A
 * background task reads length-prefixed frames and passes each complete one to HandleDataReceived.
 * Any read failure or zero-byte read ends the loop through HandleConnectionLost.
 */
#region Using Directives


using System;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;




#endregion

namespace Daldevel.Rpc.Transport
{
    /// <summary>
    /// Transport - named pipe based bidirectional connection (client side)
    /// </summary>
    internal class PipeConnection : BaseConnection
    {
        /// <summary>
        /// Serializes whole-frame writes against each other and against disposal of the pipe in
        /// StopConnection.
        /// </summary>
        private readonly object writeLock = new object();
        /// <summary>
        /// Created in SetupClient and nulled by StopConnection.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private PipeStream client;
        
        private PipeConnection(PipeStream pipeClient)
        {
            this.client = pipeClient;
            this.SetupClient();
        }

        private PipeConnection(string name)
        {
            NamedPipeClientStream clientStream = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            // Connects to the pipe on the local machine (".") and blocks until the connection is
            // made.
            clientStream.ConnectAsync().Wait();

            this.client = clientStream;
            this.SetupClient();
        }

        /// <summary>
        /// Turns false once StopConnection has nulled the pipe, which turns Send into a no-op.
        /// </summary>
        public override bool Connected => this.client is not null && this.client.IsConnected;

        /// <summary>
        /// Create and initiate a connection from a an existing Pipe (Server side)
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        public static PipeConnection Connect(PipeStream client)
        {
            return new PipeConnection(client);
        }

        /// <summary>
        /// Create and initiate a connection to a named pipe (Client side)
        /// </summary>
        /// <param name="pipeName"></param>
        /// <returns></returns>
        public static PipeConnection Connect(string pipeName)
        {
            return new PipeConnection(pipeName);
        }

        protected override void Send(byte[] data, int offset, int length)
        {
            lock (writeLock)
            {
                if (Connected)
                {
                    // Writes one whole frame while holding the lock, so frames from concurrent
                    // senders do not interleave.
                    this.client.Write(data, offset, length);
                    this.client.Flush();
                }
            }
        }

        protected override void StartConnection()
        {
            // The token only stops the task if it is cancelled before it starts; afterwards the
            // loop itself checks for cancellation.
            Task.Run(this.ReceiveTaskAsync, this.cancellationTokenSource.Token);
        }

        protected override void StopConnection()
        {
            this.cancellationTokenSource?.Cancel();

            try
            {
                lock (writeLock)
                {
                    // Disposed under the write lock, so a Send already in progress finishes its
                    // frame first.
                    this.client?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Explicitely ignored
                return;
            }
            finally
            {
                this.cancellationTokenSource = null;
                this.client = null;
            }
        }

        private async Task ReceiveTaskAsync()
        {
            byte[] lengthBuffer = new byte[4];
            // The offset carries over from the header loop into the body loop: after the header it
            // is 4, so the body is read into packetBuffer starting at index 4.
            int offset = 0;

            while (this.Connected && !this.cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    // Get packet length
                    while (offset < 4)
                    {
                        int result = await this.client.ReadAsync(lengthBuffer, offset, 4 - offset);

                        offset += result;

                        // A read of zero bytes means the other end closed the pipe; the throw
                        // sends control to the catch and then to HandleConnectionLost.
                        if (result == 0)
                        {
                            throw new Exception("Graceful shutdown in progress");
                        }
                    }

                    // The header holds the full frame length including these 4 bytes, so
                    // packetSize counts the header too.
                    uint packetSize = BitConverter.ToUInt32(lengthBuffer, 0);
                    byte[] packetBuffer = new byte[packetSize];

                    // The header bytes are copied in so HandleDataReceived gets the frame exactly
                    // as it was sent.
                    for (int i = 0; i < 4; i++)
                    {
                        packetBuffer[i] = lengthBuffer[i];
                    }

                    // Get packet
                    while (offset < packetSize)
                    {
                        int result = await this.client.ReadAsync(packetBuffer, offset, (int)packetSize - offset);

                        offset += result;

                        if (result == 0)
                        {
                            throw new Exception("Graceful shutdown in progress");
                        }
                    }

                    this.HandleDataReceived(packetBuffer);

                    // Reset for the next frame's header.
                    offset = 0;
                }
                catch (Exception ex)
                {
                    // Other exceptions
                    this.HandleConnectionLost(ex);
                    return;
                }
            }
            this.HandleConnectionLost();
        }

        private void SetupClient()
        {
            this.cancellationTokenSource = new CancellationTokenSource();            
        }
    }
}
