/*
 * Accepts named-pipe clients in a background loop. A fresh server instance is opened for each
 * client, and each connected instance is handed to OnConnection as a PipeConnection. Stop cancels
 * the pending wait, and the loop then disposes the unused instance and exits.
 */
using System;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Rpc.Transport
{
    class PipeConnectionListener : BaseConnectionListener
    {
        private readonly CancellationTokenSource shutdownToken;
        private readonly string pipeName;

        public PipeConnectionListener(string pipeName)
        {
            this.pipeName = pipeName;
            this.shutdownToken = new CancellationTokenSource();
        }

        public override void Start()
        {
            Task.Run(this.AcceptClientsAsync, shutdownToken.Token);
        }

        public override void Stop()
        {
            shutdownToken.Cancel();
        }

        private async Task AcceptClientsAsync()
        {
            while (!this.shutdownToken.IsCancellationRequested)
            {
                // Opening a new instance on each pass lets several clients connect to the same
                // pipe name, up to the system's instance limit.
                NamedPipeServerStream channel = new NamedPipeServerStream(this.pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                try
                {
                    // Cancelling the shutdown token ends this wait with
                    // OperationCanceledException.
                    await channel.WaitForConnectionAsync(shutdownToken.Token);
                }
                catch (OperationCanceledException)
                {
                    channel.Dispose();
                    return;
                }

                // Covers a client that connected just as Stop was called: the channel is disposed
                // instead of being handed out.
                if (this.shutdownToken.IsCancellationRequested)
                {
                    channel.Dispose();
                    return;
                }

                // From here on the pipe belongs to the PipeConnection and whoever handles
                // OnConnection.
                this.HandleConnection(PipeConnection.Connect(channel));
            }
        }
    }
}
