/*
 * BaseConnection transport over TCP, with optional TLS. Public factories either dial a host or
 * wrap an accepted TcpClient, and the secure variants run a blocking TLS handshake before
 * returning. SetupTcpClient captures the network stream, and SslAuthenticate replaces it with an
 * SslStream, so Send and the receive loop afterwards both go through that stream. Frames are
 * written whole under a lock. A background task reads length-prefixed frames and passes each one
 * to HandleDataReceived until a read fails or the peer closes.
 */
#region Using Directives

using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace Daldevel.Rpc.Transport
{
    /// <summary>
    /// Transport - TCP bidirectional connection (client side)
    /// </summary>
    class TcpConnection : BaseConnection
    {
        /// <summary>
        /// Serializes whole-frame writes against each other and against closing the client.
        /// </summary>
        private readonly Lock writeLock = new Lock();
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// The network stream, or the SslStream layered over it once SslAuthenticate has run.
        /// </summary>
        private Stream stream;
        private TcpClient tcpClient;

        private TcpConnection(TcpClient tcpClient)
        {
            this.tcpClient = tcpClient;
            this.SetupTcpClient();
        }

        private TcpConnection(string host, int port)
        {
            this.tcpClient = new TcpClient();
            // Blocks until the TCP connection is made; a failure surfaces from Wait as an
            // AggregateException.
            this.tcpClient.ConnectAsync(host, port).Wait();

            this.SetupTcpClient();
        }

        public override bool Connected => this.tcpClient is not null && this.tcpClient.Connected;
        public IPEndPoint RemoteEndPoint => (IPEndPoint)(this.tcpClient?.Client.RemoteEndPoint ?? new IPEndPoint(IPAddress.Any, 0));

        /// <summary>
        /// Create and initiate a connection from a an existing TcpClient (Server side)
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        public static TcpConnection Connect(TcpClient client)
        {
            return new TcpConnection(client);
        }

        /// <summary>
        /// Create and initiate a connection to a remote server (Client side)
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static TcpConnection Connect(string host, int port)
        {
            return new TcpConnection(host, port);
        }

        /// <summary>
        /// Create and initiate a secure connection from a an existing TcpClient (Server side)
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        public static TcpConnection ConnectSecure(TcpClient client, X509Certificate certificate)
        {
            // The TLS server handshake finishes before the connection is returned, so nothing is
            // sent in clear text.
            TcpConnection connection = new TcpConnection(client);
            connection.SslAuthenticate(certificate);
            return connection;
        }

        /// <summary>
        /// Create and initiate a secure connection to a remote server (Client side)
        /// </summary>
        /// <param name="secureHostname"></param>
        /// <param name="hostname"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static TcpConnection ConnectSecure(string secureHostname, string hostname, int port)
        {
            // hostname and port are used to open the socket, while secureHostname is the name
            // given to the TLS client handshake.
            TcpConnection connection = new TcpConnection(hostname, port);
            connection.SslAuthenticate(secureHostname);
            return connection;
        }

        public override string ToString()
        {
            return this.RemoteEndPoint.ToString();
        }

        protected override void Send(byte[] data, int offset, int length)
        {
            using (this.writeLock.EnterScope())
            {
                if (this.Connected)
                {
                    // Writes one whole frame while holding the lock, so frames from concurrent
                    // senders do not interleave.
                    this.stream.Write(data, offset, length);
                    this.stream.Flush();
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
                using (this.writeLock.EnterScope())
                {
                    // Closed under the write lock, so a Send already in progress finishes its
                    // frame first.
                    this.tcpClient?.Close();
                }
            }
            catch (Exception e)
            {
                // Explicitely ignored
                return;
            }
            finally
            {
                this.cancellationTokenSource = null;
                // With the client nulled, Connected reports false, so Send does nothing and the
                // receive loop stops.
                this.tcpClient = null;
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
                        int result = await this.stream.ReadAsync(lengthBuffer, offset, 4 - offset);

                        offset += result;

                        // A read of zero bytes means the peer closed the stream; the throw sends
                        // control to the catch and then to HandleConnectionLost.
                        if (result == 0)
                        {
                            throw new SocketException((int)SocketError.Disconnecting); //Graceful shutdown in progress
                        }
                    }

                    // The header holds the full frame length including these 4 bytes; a header
                    // value of 10, for example, means 6 more bytes follow.
                    uint packetSize = BitConverter.ToUInt32(lengthBuffer, 0);
                    byte[] packetBuffer = new byte[packetSize];

                    for (int i = 0; i < 4; i++)
                    {
                        // The header bytes are copied in so HandleDataReceived gets the frame
                        // exactly as it was sent.
                        packetBuffer[i] = lengthBuffer[i];
                    }

                    // Get packet
                    while (offset < packetSize)
                    {
                        int result = await this.stream.ReadAsync(packetBuffer, offset, (int)packetSize - offset);

                        offset += result;

                        if (result == 0)
                        {
                            throw new SocketException((int)SocketError.Disconnecting); //Graceful shutdown in progress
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

        private void SetupTcpClient()
        {
            this.cancellationTokenSource = new CancellationTokenSource();
            // Disables Nagle's algorithm so small frames are sent at once instead of being held
            // back for coalescing.
            this.tcpClient.NoDelay = true;
            this.stream = this.tcpClient.GetStream();
        }

        private void SslAuthenticate(string secureHostname)
        {
            // Passing false for leaveInnerStreamOpen means disposing the SslStream also disposes
            // the network stream beneath it.
            SslStream sslStream = new SslStream(this.stream, false);
            // Blocks until the client handshake completes; a handshake failure surfaces from Wait
            // as an AggregateException and the stream is not replaced.
            Task.Run(() => sslStream.AuthenticateAsClientAsync(secureHostname)).Wait();
            this.stream = sslStream;
        }

        private void SslAuthenticate(X509Certificate certificate)
        {
            SslStream sslStream = new SslStream(this.stream);
            // The arguments mean: no client certificate required, SslProtocols.None so the
            // operating system picks the protocol, and no revocation check.
            Task.Run(() => sslStream.AuthenticateAsServerAsync(certificate, false, SslProtocols.None, false)).Wait();
            this.stream = sslStream;
        }
    }
}
