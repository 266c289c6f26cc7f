/*
 * Accepts TCP clients in a background loop and hands each one to OnConnection as a TcpConnection.
 * When a certificate was supplied, each accepted client first completes a TLS server handshake.
 * Start opens the listening socket before the loop begins. Stop cancels the loop and stops the
 * listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Rpc.Transport
{
    class TcpConnectionListener : BaseConnectionListener
    {
        private readonly CancellationTokenSource shutdownToken;

        public TcpConnectionListener(IPAddress localAddress, int port)
        {
            this.TcpListener = new TcpListener(localAddress, port);
            this.shutdownToken = new CancellationTokenSource();
        }

        /// <summary>
        /// Supplying a certificate makes every accepted connection go through ConnectSecure.
        /// </summary>
        public TcpConnectionListener(IPAddress localAddress, int port, X509Certificate certificate) : this(localAddress, port)
        {
            this.Certificate = certificate;
        }

        public X509Certificate Certificate { get; }

        public TcpListener TcpListener { get; }

        public override void Start()
        {
            this.TcpListener.Start();
            Task.Run(this.AcceptClientsAsync, this.shutdownToken.Token);
        }

        public override void Stop()
        {
            this.shutdownToken.Cancel();
            // The accept call takes no token, so stopping the listener is what interrupts an
            // accept that is already pending.
            this.TcpListener.Stop();
        }

        private async Task AcceptClientsAsync()
        {
            while (!this.shutdownToken.IsCancellationRequested)
            {
                TcpClient client = await this.TcpListener.AcceptTcpClientAsync();

                // The secure path runs its TLS handshake here, inside the loop, so the next accept
                // waits until the handshake has finished.
                TcpConnection connection = this.Certificate is null ? TcpConnection.Connect(client) : TcpConnection.ConnectSecure(client, this.Certificate);

                this.HandleConnection(connection);
            }
        }
    }
}
