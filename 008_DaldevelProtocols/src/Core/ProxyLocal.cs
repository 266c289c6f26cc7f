/*
 * Uses a locally started process as the connection. The configured command runs with its standard
 * input and output redirected, and these two pipes form one duplex stream: writes go to the
 * process's input and reads come from its output. The requested host, port or endpoint are
 * ignored, because the command line alone decides where the process connects. Standard error is
 * read in the background and logged line by line. Close disposes the stream, which kills the
 * process; SendEofAsync closes only the input, so output can still be read.
 */
using System.Diagnostics;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Threading;
using System.IO;

namespace Daldevel.Protocols.Core
{
    class ProxyLocal : Connection
    {
        private readonly Upper upper;
        /// <summary>
        /// Non-null exactly while connected, which is what Connected reports; Close sets it back to
        /// null.
        /// </summary>
        private ProcessStream stream;

        public override bool Connected => stream != null;

        /// <summary>
        /// Reading Stream before a connect or after Close throws a not-connected failure instead of
        /// returning null.
        /// </summary>
        public override Stream Stream => stream ?? throw new FailException(CompletionCode.FAIL_NOT_CONNECTED);

        public ProxyLocal(Upper upper)
        {
            this.upper = upper;
        }

        public override void Close()
        {
            stream?.Dispose();
            stream = null;
        }

        private Task ConnectAsync(CancellationToken cancellationToken)
        {
            string commandLine = upper.NeedCommand(Upper.CONFIG_PROXY_COMMAND_LINE);

            // A missing or empty command fails before any process is started.
            if (string.IsNullOrEmpty(commandLine))
            {
                throw new FailException(CompletionCode.FAIL_INVALID_ARG, "No command provided");
            }

            if (upper.VerboseLevel > 1)
            {
                upper.LogVerbose("Local proxy: " + commandLine);
            }

            // The process starts inside the constructor, so this line is where a missing program
            // or a bad command surfaces as an exception.
            stream = new ProcessStream(commandLine.FilterControlChars());

            // This task is not awaited, so the stderr loop runs alongside the connection until the
            // process exits.
            stream.StandardErrorLoopAsync(upper, cancellationToken);

            // All the work is synchronous, so a completed task is returned.
            return Task.CompletedTask;
        }

        public override Task ConnectAsync(string host, int port, NetworkFamilyHint hint, CancellationToken cancellationToken)
        {
            return ConnectAsync(cancellationToken);
        }

        public override Task ConnectAsync(EndPoint address, CancellationToken cancellationToken)
        { 
            return ConnectAsync(cancellationToken);
        }

        public override EndPoint GetPeerEndpoint()
        {
            return null;
        }

        /// <summary>
        /// No socket is involved, so socket-level callers receive null.
        /// </summary>
        public override Socket GetSocket()
        {
            return null;
        }

        public override Task SendEofAsync(CancellationToken cancellationToken)
        {
            // Closing the process's standard input signals end of input to it, while its output
            // stays readable through Stream.
            stream?.Process.StandardInput.Close();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Wraps one process as a Stream. Reads, CanRead and the read overloads use its standard
        /// output; writes, flushes and CanWrite use its standard input. Seeking and length are
        /// unsupported.
        /// </summary>
        class ProcessStream : Stream
        {
            private readonly Stream input;
            private readonly Stream output;
            private readonly Process process;

            public Process Process => process;

            public ProcessStream(string commandLine)
            {
                // The first element is the program. Each remaining element is added to
                // ArgumentList as a separate argument, so the split done here decides the argument
                // boundaries.
                List<string> arguments = Helper.SplitCommandLine(commandLine);

                if (arguments.Count == 0)
                {
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG);
                }

                process = new();
                process.StartInfo.FileName = arguments[0];

                for (int i = 1; i < arguments.Count; i++)
                {
                    process.StartInfo.ArgumentList.Add(arguments[i]);
                }

                process.StartInfo.CreateNoWindow = true;
                // Redirecting the standard streams requires UseShellExecute to be false.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;

                process.Start();

                // The base streams are used so raw bytes pass through without any text encoding.
                input = process.StandardInput.BaseStream;
                output = process.StandardOutput.BaseStream;
            }

            public override bool CanRead => output.CanRead;
            public override bool CanSeek => false;
            public override bool CanWrite => input.CanWrite;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    // The process is killed before its pipes are closed and the Process object is
                    // released.
                    process.Kill();
                    input.Close();
                    output.Close();
                    process.Dispose();
                }

                base.Dispose(disposing);
            }

            public override void Flush()
            {
                input.Flush();
            }

            public override Task FlushAsync(CancellationToken cancellationToken)
            {
                return input.FlushAsync(cancellationToken);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return output.Read(buffer, offset, count);
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                return await output.ReadAsync(buffer.AsMemory(offset, count), cancellationToken);
            }

            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default)
            {
                return await output.ReadAsync(buffer, cancellationToken);
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public async Task StandardErrorLoopAsync(Upper upper, CancellationToken cancellationToken)
            {
                try
                {
                    // The exit task is raced against each pending line read, so the loop can stop
                    // at process exit even while a read is still waiting.
                    Task exitTask = process.WaitForExitAsync(cancellationToken);

                    while (!process.HasExited)
                    {
                        ValueTask<string> readTask = process.StandardError.ReadLineAsync(cancellationToken);

                        if (await Task.WhenAny(readTask.AsTask(), exitTask) == exitTask)
                        {
                            break;
                        }

                        string line = await readTask;

                        // Empty lines are not logged.
                        if (!string.IsNullOrEmpty(line))
                        {
                            upper.LogMessage(line);
                        }
                    }
                }
                catch
                {
                }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                input.Write(buffer, offset, count);
            }

            public override Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                return input.WriteAsync(buffer, offset, count, cancellationToken);
            }

            public override ValueTask WriteAsync(ReadOnlyMemory<byte> buffer, CancellationToken cancellationToken = default)
            {
                return input.WriteAsync(buffer, cancellationToken);
            }
        }
    }
}
