/*
 * Bridges a dynamic virtual channel and a local named pipe in both directions. TryCreate builds
 * the proxy, which subscribes to the channel's OnRead and opens a single-instance, asynchronous,
 * byte-mode pipe server. Start then runs a background loop that waits for one client and passes
 * each pipe read to channel.Write. The Read handler copies each channel message into the pipe.
 * Stop, also reached through Dispose, unsubscribes, cancels the shared token and disposes the
 * pipe, which ends the loop.
 */
using System;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Daldevel.Rdp.Native;

namespace Daldevel.Rdp
{
    internal class DvcPipeProxy: IDisposable
    {
        private const string Tag = nameof(DvcPipeProxy);
        
        private readonly IDvcRxChannel channel;
        private readonly string pipeName;
        private readonly byte[] dvcReadBuffer = new byte[65536];
        private readonly byte[] pipeReadBuffer = new byte[65536];
        private NamedPipeServerStream pipeServer;
        private CancellationTokenSource cts = new CancellationTokenSource();

        private DvcPipeProxy(string pipeName, IDvcRxChannel channel)
        {
            this.channel = channel;
            this.channel.OnRead += Read;
            this.pipeName = pipeName;
            
            this.pipeServer = new NamedPipeServerStream(this.pipeName, PipeDirection.InOut, maxNumberOfServerInstances: 1, PipeTransmissionMode.Byte,
                PipeOptions.Asynchronous);
        }

        /// <summary>
        /// Returns false with a null proxy for an empty name or a null channel. It does the same
        /// for any constructor exception, such as the pipe failing to open, which is logged instead
        /// of thrown.
        /// </summary>
        public static bool TryCreate(string pipeName, IDvcRxChannel channel, out DvcPipeProxy proxy)
        {
            if (string.IsNullOrEmpty(pipeName) || channel == null)
            {
                proxy = null;
                return false;   
            }
            
            try
            {
                proxy = new DvcPipeProxy(pipeName, channel);
                return true;
            }
            catch (Exception e)
            {
                NativeRdp.WLog_WARN(Tag, $"failed to create DvcPipeProxy: {e}");
                proxy = null;
                return false;
            }
        }
        
        public void Dispose()
        {
            Stop();
        }
        
        internal void Start()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    NativeRdp.WLog_DBG(Tag, "listening on " + this.pipeName);
                    // The proxy accepts only one client connection. When that client closes, the
                    // loop returns and no new connection is awaited.
                    await this.pipeServer!.WaitForConnectionAsync(cts.Token);
                    while (!cts.IsCancellationRequested)
                    {
                        if (this.pipeServer == null)
                        {
                            NativeRdp.WLog_WARN(Tag, $"pipe server read failure, pipe is null");
                            return;
                        }
                    
                        int readBytes = await this.pipeServer!.ReadAsync(pipeReadBuffer, 0, this.pipeReadBuffer.Length, cts.Token);
                        if (readBytes == 0)
                        {
                            // 0 byte read indicates end-of-file
                            NativeRdp.WLog_DBG(Tag, $"pipe server read end of file");
                            return;
                        }
                        
                        GCHandle? dataHandle = null;
                        try
                        {
                            // The range copies the bytes actually read into a new array. That
                            // array is pinned only for the channel.Write call and is freed in
                            // finally, even if Write throws.
                            dataHandle = GCHandle.Alloc(pipeReadBuffer[..readBytes], GCHandleType.Pinned);
                            channel.Write(dataHandle.Value.AddrOfPinnedObject(), readBytes);
                        }
                        finally
                        {
                            if(dataHandle != null)
                                dataHandle.Value.Free();
                        }
                    }
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    // Cancellation from Stop ends the task silently. Any other failure is logged
                    // and also ends the loop.
                    NativeRdp.WLog_WARN(Tag, $"pipe server read failure: {e}");
                }
            }, cts.Token);
        }
        
        internal void Stop()
        {
            if (this.channel != null)
            {
                this.channel.OnRead -= Read;
            }
            
            cts?.Cancel();
            cts?.Dispose();
            cts = null;

            // DisposeAsync is not awaited. Setting the field to null is what makes later Read
            // calls drop their data.
            this.pipeServer?.DisposeAsync();
            this.pipeServer = null;
        }
        
        private async Task<ChannelError> Read(object o, nint data, nuint size)
        {
            if (this.pipeServer == null)
            {
                NativeRdp.WLog_WARN(Tag, $"pipe server write failure, pipe is null");
                return ChannelError.Ok;
            }

            // A message larger than the 64 KiB buffer is dropped with a warning, not split.
            if (size.ToUInt32() > this.dvcReadBuffer.Length)
            {
                NativeRdp.WLog_WARN(Tag, $"pipe server write failure, data size {size} exceeds buffer length");
                return ChannelError.Ok;
            }
            
            // dvcReadBuffer is reused for every message, so each pipe write must finish before the
            // next copy into it.
            Marshal.Copy(data,dvcReadBuffer, 0, (int)size);

            try
            {
                await this.pipeServer!.WriteAsync(this.dvcReadBuffer[..(int)size], cts.Token);
                await pipeServer!.FlushAsync(cts.Token);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                NativeRdp.WLog_WARN(Tag, $"pipe server write failure: {e}");
                return ChannelError.Ok;
            }

            // Every path returns ChannelError.Ok, so write failures appear only in the log and
            // never reach the channel.
            return ChannelError.Ok;
        }
    }
}
