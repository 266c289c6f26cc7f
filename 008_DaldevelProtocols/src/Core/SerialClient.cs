/*
 * Runs a serial-port session on a background task and feeds the received bytes to a terminal.
 * Connect starts DoSessionAsync, which initialises the terminal and opens a platform-specific Port
 * stream from settings read through upper. It then gives the port to the terminal as its server
 * and pumps incoming bytes into terminal.ParseData until the stream ends or cancellation is seen.
 * Abort and Disconnect act only through the Cancel and Graceful token sources held by upper, while
 * the loops poll upper.Combined. StandardPort wraps System.IO.Ports.SerialPort, and WindowsPort
 * drives a kernel32 handle with overlapped I/O completed on the thread pool.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Daldevel.Protocols.Core;

/// <summary>
/// Owns no thread or port between sessions: each Connect builds a new Port inside DoSessionAsync,
/// and all session control goes through upper's token sources.
/// </summary>
internal class SerialClient
{
    /// <summary>
    /// Parser that consumes received bytes and is handed the open port as its server for the length
    /// of a session.
    /// </summary>
    private readonly Terminal terminal;

    /// <summary>
    /// Host object supplying settings, logging, cancellation sources and the Connected,
    /// Disconnected and SendResult notifications.
    /// </summary>
    private readonly Upper upper;

    public SerialClient(Terminal terminal, Upper upper)
    {
        this.terminal = terminal;
        this.upper = upper;

        // upper receives the terminal before any session starts, so the two objects reference each
        // other from construction on.
        this.upper.Terminal = this.terminal;
    }

    public void Abort()
    {
        // Hard stop: cancels the token that the input loop passes to every pending ReadAsync.
        upper.Cancel.Cancel();
    }

    public void Connect()
    {
        // Fire and forget: the task is discarded, so DoSessionAsync catches its own exceptions and
        // reports them through upper.SendResult.
        var _ = Task.Run(DoSessionAsync);
    }

    public void Disconnect()
    {
        // Graceful is cancelled at once and Cancel only 500 ms later, so a session that does not
        // wind down in that time is then cancelled hard.
        upper.Graceful.Cancel();
        upper.Cancel.CancelAfter(500);
    }

    private async Task DoInputLoopAsync(Stream stream)
    {
        // Bytes that ParseData does not consume stay in this buffer and are joined by the next
        // read, so a message split across reads can still be parsed whole.
        var buffer = new WorkBuffer(4000);

        try
        {
            while (!upper.Combined.IsCancellationRequested)
            {
                // One read is started per outer pass and then waited on in slices below, rather
                // than being restarted after each timeout.
                var readTask = stream.ReadAsync(buffer.AvailableMemory(), upper.Cancel.Token).AsTask();

                // Waits in 500 ms slices so that a cancellation of upper.Combined is noticed even
                // while the read stays pending.
                while (!upper.Combined.IsCancellationRequested)
                {
                    // Linked to Combined so the delay ends early on cancellation; each slice gets
                    // its own source, disposed at the end of the pass.
                    using var delayCancel = CancellationTokenSource.CreateLinkedTokenSource(upper.Combined.Token);
                    Task delayTask = Task.Delay(500, delayCancel.Token);

                    if (await Task.WhenAny(delayTask, readTask) != delayTask)
                    {
                        // The read finished first, so the delay is cancelled to avoid leaving a
                        // timer running.
                        delayCancel.Cancel();
                        break;
                    }

                    // If Combined was cancelled during the slice, this await throws
                    // OperationCanceledException, which the catch below treats as a normal end.
                    await delayTask;
                }

                // Reached with a finished read, or after the inner loop saw Combined cancelled, in
                // which case this still waits for the pending read to finish or fail.
                int read = await readTask;

                // A zero-byte read ends the session; WindowsPort also returns 0 when it has no
                // open handle.
                if (read == 0)
                    break;

                buffer.AvailableCommit(read);

                // ParseData returns how many leading bytes it consumed; for example, 10 buffered
                // bytes with 7 parsed leaves 3 at the front for the next pass.
                int processed = terminal.ParseData(buffer.Span);

                if (processed > 0)
                    buffer.Delete(0, processed);
            }
        }
        catch (Exception ex)
        {
            // Cancellation ends the loop quietly; any other exception is logged and rethrown to
            // DoSessionAsync.
            if (ex is not OperationCanceledException)
            {
                upper.LogMessage("Input loop exception: " + ex.Message);
                throw;
            }
        }
    }

    /// <summary>
    /// Order matters: Init, open the port, attach it to the terminal, report Connected, then pump
    /// input; the cleanup after the catch runs whether the session ended normally or with an
    /// exception.
    /// </summary>
    private async Task DoSessionAsync()
    {
        try
        {
            terminal.Init();

            if (upper.VerboseLevel > 0)
                upper.LogVerbose($"Starting Serial, verbose level: {upper.VerboseLevel}");

            using Port port = OperatingSystem.IsWindows() ? new WindowsPort() : new StandardPort();

            // Open reads its settings from upper and throws on a missing name or an OS error,
            // skipping Connected and going straight to SendResult.
            port.Open(upper);

            // The terminal writes through this port; the callback given with it does nothing.
            terminal.SetServer(port, static (_, _) =>
            {
            }
            );

            upper.Connected();

            await DoInputLoopAsync(port);
        }
        catch (Exception ex)
        {
            // Failures are reported here rather than rethrown, because nothing awaits this task.
            upper.SendResult(ex);
        }

        // The using declaration is scoped to the try block, so by this point the port has already
        // been disposed and the terminal is detached from it.
        terminal.SetServer(null, null);

        upper.Disconnected();
    }

    /// <summary>
    /// Base for both platform ports: a read/write stream with no length, position or seeking, plus
    /// an Open that configures the device from upper's properties.
    /// </summary>
    private abstract class Port : Stream
    {
        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotImplementedException();

        public override long Position { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        public abstract void Open(Upper upper);

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }
    }

    private class StandardPort : Port
    {
        private System.IO.Ports.SerialPort port = new System.IO.Ports.SerialPort();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                port.Dispose();

            base.Dispose(disposing);
        }

        public override void Flush()
        {
            port.BaseStream.Flush();
        }

        public override void Open(Upper upper)
        {
            // Every serial property is read from upper with index 0; an empty or null name stops
            // the open with FAIL_INVALID_ARG.
            var name = upper.String((uint)PropertyId.SERIAL_PORT_NAME, 0);

            if (string.IsNullOrEmpty(name))
            {
                upper.LogMessage("Serial port name is empty");
                throw new FailException(CompletionCode.FAIL_INVALID_ARG);
            }

            port.PortName = name;
            port.BaudRate = (int)upper.Value((uint)PropertyId.SERIAL_BAUD_RATE, 0);
            port.DataBits = (int)upper.Value((uint)PropertyId.SERIAL_DATA_BITS, 0);

            // Stop-bit codes: 2 selects One, 4 selects Two, and any other value selects
            // OnePointFive, matching the codes WindowsPort maps to DCB values.
            port.StopBits = upper.Value((uint)PropertyId.SERIAL_STOP_BITS, 0) switch
            {
                2 => System.IO.Ports.StopBits.One,
                4 => System.IO.Ports.StopBits.Two,
                _ => System.IO.Ports.StopBits.OnePointFive,
            };

            // Parity values outside the five known members fall back to None.
            port.Parity = ((SerialParity)upper.Value((uint)PropertyId.SERIAL_PARITY, 0)) switch
            {
                SerialParity.None => System.IO.Ports.Parity.None,
                SerialParity.Odd => System.IO.Ports.Parity.Odd,
                SerialParity.Even => System.IO.Ports.Parity.Even,
                SerialParity.Mark => System.IO.Ports.Parity.Mark,
                SerialParity.Space => System.IO.Ports.Parity.Space,
                _ => System.IO.Ports.Parity.None,
            };

            // Opened only after every setting is applied, so the port starts with the requested
            // line settings.
            port.Open();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return port.BaseStream.Read(buffer, offset, count);
        }

        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            // Async reads and writes go straight to the SerialPort's BaseStream.
            return port.BaseStream.ReadAsync(buffer);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            port.BaseStream.Write(buffer, offset, count);
        }

        public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            return port.BaseStream.WriteAsync(buffer);
        }
    }

    /// <summary>
    /// Created by DoSessionAsync only when OperatingSystem.IsWindows is true, which satisfies this
    /// platform attribute.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private class WindowsPort : Port
    {
        /// <summary>
        /// Arguments for CreateFile; FILE_FLAG_OVERLAPPED is what allows ReadFile and WriteFile to
        /// take a NativeOverlapped and complete asynchronously.
        /// </summary>
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        private const int ERROR_IO_PENDING = 997;

        /// <summary>
        /// Bit masks inside DCB.Flags; the two-bit DTR and RTS control fields are cleared with
        /// their mask before a new mode is set.
        /// </summary>
        private const uint fBinary = 1u;
        private const uint fParity = 2u;
        private const uint fOutxCtsFlow = 4u;
        private const uint fOutxDsrFlow = 8u;
        private const uint fDtrControl_mask = 0x30u;
        private const uint fDtrControl_enable = 0x10u;
        private const uint fDtrControl_handshake = 0x20u;
        private const uint fDsrSensitivity = 0x40u;
        private const uint fTXContinueOnXoff = 0x80u;
        private const uint fOutX = 0x100u;
        private const uint fInX = 0x200u;
        private const uint fErrorChar = 0x400u;
        private const uint fNull = 0x800u;
        private const uint fRtsControl_mask = 0x3000u;
        private const uint fRtsControl_enable = 0x1000u;
        private const uint fRtsControl_handshake = 0x2000u;
        private const uint fAbortOnError = 0x4000u;

        private Microsoft.Win32.SafeHandles.SafeFileHandle handle;

        /// <summary>
        /// Binds the handle to the thread pool so overlapped completions run the callbacks given to
        /// AllocateNativeOverlapped; null until Open succeeds.
        /// </summary>
        private ThreadPoolBoundHandle boundHandle;

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        private static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(string lpFileName,
                  uint dwDesiredAccess,
                  uint dwShareMode,
                  nint lpSecurityAttributes,
                  uint dwCreationDisposition,
                  uint dwFlagsAndAttributes,
                  nint hTemplateFile);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetCommState", SetLastError = true)]
        private static extern bool GetCommState(Microsoft.Win32.SafeHandles.SafeFileHandle hFile, ref DCB lpDCB);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
        private unsafe static extern bool ReadFile(Microsoft.Win32.SafeHandles.SafeFileHandle hFile, byte* lpBuffer,
        int nNumberOfBytesToRead, out int lpNumberOfBytesRead, NativeOverlapped* lpOverlapped);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetCommState", SetLastError = true)]
        private static extern bool SetCommState(Microsoft.Win32.SafeHandles.SafeFileHandle hFile, [System.Runtime.InteropServices.In] ref DCB lpDCB);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "SetCommTimeouts", SetLastError = true)]
        public static extern bool SetCommTimeouts(Microsoft.Win32.SafeHandles.SafeFileHandle hFile, [System.Runtime.InteropServices.In] ref COMMTIMEOUTS lpCommTimeouts);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
        private unsafe static extern bool WriteFile(Microsoft.Win32.SafeHandles.SafeFileHandle hFile, byte* lpBuffer,
        int nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, NativeOverlapped* lpOverlapped);

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => throw new NotImplementedException();

        public override long Position { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }

        /// <summary>
        /// The thread-pool binding is released before the file handle it was bound to, and both
        /// fields are cleared so later reads and writes return 0.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                boundHandle?.Dispose();
                boundHandle = null;

                handle?.Dispose();
                handle = null;
            }

            base.Dispose(disposing);
        }

        public override void Flush()
        {
            // Not implemented
        }

        public override void Open(Upper upper)
        {
            string name = upper.String((uint)PropertyId.SERIAL_PORT_NAME, 0);

            if (string.IsNullOrEmpty(name))
            {
                upper.LogMessage("Serial port name is empty");
                throw new FailException(CompletionCode.FAIL_INVALID_ARG);
            }

            // Bare names get the device prefix, for example COM10 becomes \\.\COM10; names already
            // starting with a backslash are used as given.
            if (name[0] != '\\')
                name = @"\\.\" + name;

            uint baudRate = (uint)upper.Value((uint)PropertyId.SERIAL_BAUD_RATE, 0);
            byte dataBits = (byte)upper.Value((uint)PropertyId.SERIAL_DATA_BITS, 0);
            long stopBits = upper.Value((uint)PropertyId.SERIAL_STOP_BITS, 0);
            var parity = (SerialParity)upper.Value((uint)PropertyId.SERIAL_PARITY, 0);
            var flowControl = (SerialFlowControl)upper.Value((uint)PropertyId.SERIAL_FLOW_CONTROL, 0);

            if (upper.VerboseLevel > 1)
                upper.LogVerbose("Opening " + name);

            // Share mode 0 opens the port exclusively; OPEN_EXISTING fails if the device is
            // absent, reaching the invalid-handle branch below.
            handle = CreateFile(name, GENERIC_READ | GENERIC_WRITE | FILE_ATTRIBUTE_NORMAL, 0,
                            0, OPEN_EXISTING,
                            FILE_FLAG_OVERLAPPED,
                            0);

            if (handle.IsInvalid)
            {
                int errorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                var e = new Win32Exception(errorCode);
                upper.LogMessage($"Unable to open serial port: error {errorCode}, {e.Message}");
                throw e;
            }

            // GetCommState requires DCBlength to hold the structure size before the call.
            DCB commParams = new()
            {
                DCBlength = (uint)System.Runtime.InteropServices.Marshal.SizeOf<DCB>()
            };

            // The current device state is read first and then modified, so fields not set here
            // keep the driver's values.
            if (GetCommState(handle, ref commParams))
            {
                // Baseline: binary mode, no hardware or XON/XOFF handshaking, DTR and RTS held on,
                // no error or null-byte processing and no abort on error; flow control below may
                // override parts of it.
                commParams.Flags |= fBinary;
                commParams.Flags &= ~fOutxCtsFlow;
                commParams.Flags &= ~fOutxDsrFlow;
                commParams.Flags &= ~fDtrControl_mask;
                commParams.Flags |= fDtrControl_enable;
                commParams.Flags &= ~fDsrSensitivity;
                commParams.Flags &= ~fTXContinueOnXoff;
                commParams.Flags &= ~fOutX;
                commParams.Flags &= ~fInX;
                commParams.Flags &= ~fErrorChar;
                commParams.Flags &= ~fNull;
                commParams.Flags &= ~fRtsControl_mask;
                commParams.Flags |= fRtsControl_enable;
                commParams.Flags &= ~fAbortOnError;

                commParams.BaudRate = baudRate;
                commParams.ByteSize = dataBits;
                // Converts the stop-bit codes to DCB values: 2 gives 0 (one), 4 gives 2 (two),
                // anything else gives 1 (one and a half).
                commParams.StopBits = stopBits switch
                {
                    2 => 0,
                    4 => 2,
                    _ => 1
                };
                // Parity becomes the DCB codes 0 to 4; unknown values fall back to 0, no parity.
                commParams.Parity = parity switch
                {
                    SerialParity.None => 0,
                    SerialParity.Odd => 1,
                    SerialParity.Even => 2,
                    SerialParity.Mark => 3,
                    SerialParity.Space => 4,
                    _ => 0
                };

                // Each handshake mode replaces the matching baseline bits: RTS/CTS switches RTS to
                // handshake and watches CTS, DSR/DTR does the same for DTR and DSR.
                switch (flowControl)
                {
                    case SerialFlowControl.XonXoff:
                        commParams.Flags |= fOutX;
                        commParams.Flags |= fInX;
                        break;

                    case SerialFlowControl.RtsCts:
                        commParams.Flags &= ~fRtsControl_mask;
                        commParams.Flags |= fRtsControl_handshake;
                        commParams.Flags |= fOutxCtsFlow;
                        break;

                    case SerialFlowControl.DsrDtr:
                        commParams.Flags &= ~fDtrControl_mask;
                        commParams.Flags |= fDtrControl_handshake;
                        commParams.Flags |= fOutxDsrFlow;
                        break;

                    default:
                        break;
                }

                if (upper.VerboseLevel > 1)
                    upper.LogVerbose($"Setting {baudRate}-{dataBits}-{stopBits}-parity={parity}-flowcontrol={flowControl}");

                if (!SetCommState(handle, ref commParams))
                {
                    var errorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    var e = new Win32Exception(errorCode);
                    upper.LogMessage($"Unable to setup serial port: error {errorCode}, {e.Message}");
                    throw e;
                }

                // In milliseconds: with a 1 ms interval and zero totals, a read waits for the
                // first byte and then returns once the line has been idle for the interval,
                // handing back whatever has arrived; writes have no timeout.
                COMMTIMEOUTS timeout = new()
                {
                    ReadIntervalTimeout = 1u,
                    ReadTotalTimeoutMultiplier = 0,
                    ReadTotalTimeoutConstant = 0,
                    WriteTotalTimeoutMultiplier = 0,
                    WriteTotalTimeoutConstant = 0
                };

                if (!SetCommTimeouts(handle, ref timeout))
                {
                    var errorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                    var e = new Win32Exception(errorCode);
                    upper.LogMessage($"Unable to setup serial port timeouts: error {errorCode}, {e.Message}");
                    throw e;
                }

                // Binding comes last, so a failure anywhere above leaves boundHandle null and
                // later reads and writes return 0.
                boundHandle = ThreadPoolBoundHandle.BindHandle(handle);
            }
            else
            {
                var errorCode = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                var e = new Win32Exception(errorCode);
                upper.LogMessage($"Unable to read serial port state: error {errorCode}, {e.Message}");
                throw e;
            }
        }

        /// <summary>
        /// Synchronous reads are not provided; the input loop only uses ReadAsync.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotImplementedException();
        }

        public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
        {
            return await ReadBufferAsync(buffer);
        }

        /// <summary>
        /// Issues one overlapped ReadFile and returns a task completed by the thread-pool callback
        /// with the byte count, or with an IOException on error.
        /// </summary>
        public unsafe Task<int> ReadBufferAsync(Memory<byte> buffer)
        {
            if (handle == null || boundHandle == null)
                return Task.FromResult(0);

            // Continuations run asynchronously so awaiting code does not run inline inside the
            // completion callback before it unpins the buffer and frees the overlapped.
            var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

            // The buffer stays pinned for the whole operation, because the OS writes into it after
            // this method returns; the callback releases the pin.
            var memoryHandle = buffer.Pin();

            // The callback frees the overlapped through this captured binding, even if Dispose
            // later clears the field.
            var bound = boundHandle;

            NativeOverlapped* pOverlapped = bound.AllocateNativeOverlapped((uint errorCode, uint numBytes, NativeOverlapped* overlappedPtr) =>
            {
                if (errorCode != 0)
                {
                    tcs.TrySetException(new IOException("Read failed", new Win32Exception((int)errorCode)));
                }
                else
                {
                    tcs.TrySetResult((int)numBytes);
                }

                memoryHandle.Dispose();
                bound.FreeNativeOverlapped(overlappedPtr);
            }, null, null);

            // fixed only supplies the address; the memory stays pinned through memoryHandle after
            // this block ends.
            fixed (byte* pBuffer = &buffer.Span.GetPinnableReference())
            {
                // ERROR_IO_PENDING means the read was queued; on an immediate success the
                // completion is still posted to the bound handle, so the callback completes the
                // task in both cases.
                if (!ReadFile(handle, pBuffer, buffer.Length, out _, pOverlapped))
                {
                    int lastError = Marshal.GetLastWin32Error();

                    // Any other error means no completion will arrive, so the pin and overlapped
                    // are released here before throwing.
                    if (lastError != ERROR_IO_PENDING)
                    {
                        memoryHandle.Dispose();
                        boundHandle.FreeNativeOverlapped(pOverlapped);
                        throw new Win32Exception(lastError);
                    }
                }
            }

            return tcs.Task;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotImplementedException();
        }

        public override void SetLength(long value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Blocks the caller until the whole buffer has been written through the async path.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Running the i/o operation on the thread pool and waiting for it to complete.

            var writeAction = Task.Run(() => WriteAsync(buffer.AsMemory(offset, count)).AsTask());
            writeAction.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Repeats partial writes until all bytes are sent; for example, 100 bytes with 60 accepted
        /// continues with the last 40, and a write of 0 throws.
        /// </summary>
        public override async ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
        {
            int toWrite = buffer.Length;

            while (toWrite > 0)
            {
                int written = await WriteBufferAsync(buffer);

                if (written == 0)
                    throw new IOException("Unable to write to serial port");

                toWrite -= written;

                buffer = buffer[written..];
            }
        }

        /// <summary>
        /// Same pinning, callback and cleanup pattern as ReadBufferAsync, using WriteFile; returns
        /// 0 when the port is not open.
        /// </summary>
        public unsafe Task<int> WriteBufferAsync(ReadOnlyMemory<byte> buffer)
        {
            if (handle == null || boundHandle == null)
                return Task.FromResult(0);

            var tcs = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);

            var memoryHandle = buffer.Pin();

            var bound = boundHandle;

            NativeOverlapped* pOverlapped = bound.AllocateNativeOverlapped((uint errorCode, uint numBytes, NativeOverlapped* overlappedPtr) =>
            {
                if (errorCode != 0)
                {
                    tcs.TrySetException(new IOException("Read failed", new Win32Exception((int)errorCode)));
                }
                else
                {
                    tcs.TrySetResult((int)numBytes);
                }

                memoryHandle.Dispose();
                bound.FreeNativeOverlapped(overlappedPtr);
            }, null, null);

            fixed (byte* pBuffer = &buffer.Span.GetPinnableReference())
            {
                if (!WriteFile(handle, pBuffer, buffer.Length, out _, pOverlapped))
                {
                    int lastError = Marshal.GetLastWin32Error();

                    if (lastError != ERROR_IO_PENDING)
                    {
                        memoryHandle.Dispose();
                        boundHandle.FreeNativeOverlapped(pOverlapped);
                        throw new Win32Exception(lastError);
                    }
                }
            }

            return tcs.Task;
        }

        /// <summary>
        /// Sequential layout of the kernel32 DCB with its bit fields packed into Flags; field order
        /// and sizes must stay as they are for GetCommState and SetCommState.
        /// </summary>
        private struct DCB
        {
            public uint DCBlength;           // sizeof(DCB)
            public uint BaudRate;            // current baud rate
            public uint Flags;               // bit fields, see following constants
            public ushort Reserved;          // not used
            public ushort XonLim;            // min free chars in input buffer when using XON/XOFF
            public ushort XoffLim;           // max free chars in input buffer
            public byte ByteSize;            // bits/byte, 4-8
            public byte Parity;              // parity: 0-4=no, odd, even, mark, space
            public byte StopBits;            // stop bits: 0,1,2 = 1, 1.5, 2
            public sbyte XonChar;            // tx and rx Xon character
            public sbyte XoffChar;           // tx and rx Xoff character
            public sbyte ErrorChar;          // error replacement character
            public sbyte EofChar;            // end of input character
            public sbyte EvtChar;            // received event character
            public ushort Reserved1;         // reserved; do not use
        }

        /// <summary>
        /// Timeout block passed to SetCommTimeouts; all values are in milliseconds, and a zero
        /// total means no total timeout.
        /// </summary>
        public struct COMMTIMEOUTS
        {
            public uint ReadIntervalTimeout;         // Maximum time allowed to elapse before the arrival of the next byte on the communications line.
            public uint ReadTotalTimeoutMultiplier;  // Multiplier of the time_out total value for Read operation
            public uint ReadTotalTimeoutConstant;    // Constant of the time_out total value for Read operation
            public uint WriteTotalTimeoutMultiplier; // Multiplier of the time_out total value for Write operation
            public uint WriteTotalTimeoutConstant;   // Constant of the time_out total value for Write operation
        };
    }
}
