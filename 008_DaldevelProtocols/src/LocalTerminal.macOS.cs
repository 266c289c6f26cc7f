/*
 * Runs a local shell inside a pseudo-terminal and connects it to a Terminal view. Connect
 * initializes the terminal and starts PerformSessionAsync on the thread pool. That method builds
 * the working directory, environment and argument list from the Upper settings, opens a pty, and
 * spawns the shell on its slave side. It then hands the master side to the terminal as a
 * FileStream and pumps output through StreamerTaskAsync until end of stream, cancellation or an
 * error. Resizes come back through SizeCallback, and the session's finally block always detaches
 * the stream and reports Disconnected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
    internal class LocalTerminal
    {
        readonly Terminal _terminal;
        readonly Upper _upper;
        /// <summary>
        /// Set only by LaunchProcessWithStreamsAsync; the finalizer kills and disposes it if it is
        /// still set.
        /// </summary>
        Process? _shellProcess;

        /// <summary>
        /// Master side of the pty, -1 until openpty succeeds; SizeCallback ignores resizes while it
        /// is -1.
        /// </summary>
        Int32 _MasterPty = -1;

        /// <summary>
        /// Nonzero stops the read loop in StreamerTaskAsync; the session sets it to 1 when it
        /// fails.
        /// </summary>
        Byte _Quit;
        
        [DllImport("libc", SetLastError = true)]
        static extern int setenv(string name, string? value, int overwrite);

        [DllImport("libc")]
        static extern int posix_spawnp(out int pid, nint file, nint fileActions, nint attributes, nint argv, nint envp);

        [DllImport("libc")]
        static extern int posix_spawn_file_actions_init(nint fileActions);

        [DllImport("libc")]
        static extern int posix_spawn_file_actions_addchdir_np(nint fileActions, nint path);

        [DllImport("libc")]
        static extern int posix_spawn_file_actions_addopen(nint fileActions, int fd, nint path, int flags, int mode);

        [DllImport("libc")]
        static extern int posix_spawn_file_actions_adddup2(nint fileActions, int fd, int newFd);

        [DllImport("libc")]
        static extern int posix_spawn_file_actions_addclose(nint fileActions, int fd);

        [DllImport("libc")]
        static extern int posix_spawn_file_actions_destroy(nint fileActions);

        [DllImport("libc")]
        static extern int posix_spawnattr_init(nint attributes);

        [DllImport("libc")]
        static extern int posix_spawnattr_setflags(nint attributes, short flags);

        [DllImport("libc")]
        static extern int posix_spawnattr_destroy(nint attributes);
        

        [DllImport("libc")]
        static extern int forkpty(out int master, nint name, nint termp, ref Winsize winp);

        [DllImport("libc")]
        static extern int execvp(string file, string[] argv);

        [DllImport("libc")]
        static extern int read(int fd, byte[] buffer, int count);

        [DllImport("libc")]
        static extern int write(int fd, byte[] buffer, int count);
        
        [DllImport("libc", SetLastError = true)]
        static extern int openpty(out int master, out int slave, nint name, nint termp, nint winp);

        [DllImport("libc", SetLastError = true)]
        static extern int fork();

        [DllImport("libc", SetLastError = true)]
        static extern int execvp(nint progName, nint argv);

        [DllImport("libc", SetLastError = true)]
        static extern int dup2(int fd1, int fd2);

        [DllImport("libc", SetLastError = true)]
        static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        static extern int setsid();

        /// <summary>
        /// On macOS the ioctl entry is bound directly in libsystem_kernel; Linux uses the libc
        /// ioctl below, with its own request code.
        /// </summary>
        [DllImport("/usr/lib/system/libsystem_kernel.dylib", EntryPoint = "__ioctl", SetLastError = true)]
        static extern int ioctl(int fd, nuint request, ref Winsize winsize);

        [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
        static extern int ioctlLinux(int fd, nuint request, ref Winsize winsize);

        public LocalTerminal(Terminal pTerminal, Upper pUpper)
        {
            _upper = pUpper;
            _terminal = pTerminal;
            _shellProcess = null;
        }

        ~LocalTerminal()
        {
            _shellProcess?.Kill();
            _shellProcess?.Dispose();
            _shellProcess = null;
        }

        /// <summary>
        /// Mirrors the C struct winsize: four 16-bit fields in this order, rows first, passed by
        /// reference to ioctl.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct Winsize
        {
            public ushort ws_row;

            public ushort ws_col;

            public ushort ws_xpixel;

            public ushort ws_ypixel;
        }

        /// <summary>
        /// The window-size request and the new-session spawn flag have different values on macOS
        /// and Linux, so each is chosen at its call site with OperatingSystem.IsLinux.
        /// </summary>
        private const nuint TIOCSWINSZ = 0x80087467; // Window size

        private const nuint TIOCSWINSZ_LINUX = 0x5414;

        private const ulong TIOCSCTTY = 0x20007484; // Make controlling terminal

        private const short POSIX_SPAWN_SETSID = 0x400;

        private const short POSIX_SPAWN_SETSID_LINUX = 0x80;

        private const int O_RDWR = 2;

        /// <summary>
        /// Sets the pty window size in cells. Values are truncated to 16 bits and the pixel sizes
        /// stay zero. It is called once right after openpty and then by the terminal on each
        /// resize.
        /// </summary>
        void SizeCallback(uint width, uint heigth)
        {
            if (_MasterPty == -1)
                return;
            Winsize win = new()
            {
                ws_row = (ushort) heigth,
                ws_col = (ushort) width
            };
            int res = OperatingSystem.IsLinux() ? ioctlLinux(_MasterPty, TIOCSWINSZ_LINUX, ref win) : ioctl(_MasterPty, TIOCSWINSZ, ref win);
            if (res != 0)
            {
                int err = Marshal.GetLastWin32Error();
            }
        }

        /// <summary>
        /// Only logs the start when verbose logging is on; a failure while logging is printed in
        /// the terminal instead of being thrown.
        /// </summary>
        async void PerformConnexion()
        {
            try
            {
                if (_upper.VerboseLevel > 0)
                    _upper.LogVerbose("Initiate connection");
            }
            catch (Exception)
            {
                Span<byte> data = Encoding.Latin1.GetBytes("CONNEXION FAILED!\r\n");
                _terminal?.ParseData(data);
            }
        }

        async Task PerformSessionAsync()
        {
            try
            {
                PerformConnexion();

                // The working directory falls back to the user's home folder when the setting is
                // null or empty.
                String? currentPath = _upper.String(CoreString.TerminalDirectory);
                if (String.IsNullOrEmpty(currentPath))
                    currentPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

                var envVars = new Dictionary<string, string>();
                // Extra variables come as CRLF-separated NAME=VALUE lines, and a line that does
                // not split into exactly two parts is skipped: 'A=1' adds A, while 'B=x=y' is
                // dropped. A repeated name makes Dictionary.Add throw, which ends the session
                // through the outer catch.
                String? envSt = _upper.String(CoreString.EnvVar);
                if (!String.IsNullOrEmpty(envSt))
                {
                    var envVar =  envSt.Split("\r\n");
                    foreach(var envV in envVar)
                    {
                        string[] v = envV.Split("=");
                        if (v.Length == 2)
                            envVars.Add(v[0], v[1]);
                    }
                }
                String? shell = _upper.String(CoreString.TerminalShell);

                if (String.IsNullOrEmpty(shell))
                    shell = "/bin/zsh";

                // The shell setting is split into arguments; argv[0] is also the file that
                // posix_spawnp looks up on PATH.
                List<string> argumentsOriginal = Helper.SplitCommandLine(shell);
                // Marshaling turns the null entry into a zero pointer, which is the terminator the
                // argv array needs.
                argumentsOriginal.Add(null);

                Winsize win = new()
                {
                    ws_row = (UInt16) _terminal.InitialSize.H,
                    ws_col = (UInt16) _terminal.InitialSize.W
                };
                // The shell is started by posix_spawnp, which runs no managed code in the child: a forked copy of this
                // process would wait forever in the runtime for a collection that was under way at the fork.
                Dictionary<string, string?> variables = Environment.GetEnvironmentVariables().Cast<System.Collections.DictionaryEntry>().ToDictionary(entry => (string)entry.Key, entry => (string?)entry.Value);
                // User-supplied variables override inherited ones with the same name.
                foreach (var pair in envVars)
                    variables[pair.Key] = pair.Value;
                nint path = Marshal.StringToCoTaskMemUTF8(currentPath);
                // name receives the slave device path from openpty; actions and attributes are raw
                // storage for the opaque posix_spawn structures, which their init calls fill in.
                nint name = Marshal.AllocCoTaskMem(1024);
                nint actions = Marshal.AllocCoTaskMem(1024);
                nint attributes = Marshal.AllocCoTaskMem(1024);
                // Each variable becomes a UTF-8 'NAME=VALUE' string, and the appended 0 ends the
                // envp array.
                nint[] env = variables.Select(pair => Marshal.StringToCoTaskMemUTF8($"{pair.Key}={pair.Value}")).Append(0).ToArray();
                nint[] argv = argumentsOriginal.Select(Marshal.StringToCoTaskMemUTF8).ToArray();
                nint envArray = Marshal.AllocCoTaskMem(env.Length * nint.Size);
                nint argvArray = Marshal.AllocCoTaskMem(argv.Length * nint.Size);
                Marshal.Copy(env, 0, envArray, env.Length);
                Marshal.Copy(argv, 0, argvArray, argv.Length);

                // Stays -1 only if openpty fails; otherwise it holds the posix_spawnp result,
                // which is 0 on success.
                int error = -1;
                if (openpty(out _MasterPty, out int slave, name, 0, 0) == 0)
                {
                    // Applied before the spawn, so the shell starts with the terminal's initial
                    // dimensions.
                    SizeCallback(win.ws_col, win.ws_row);
                    // The child leads a new session, whose first terminal opened, the pty, becomes its controlling one.
                    posix_spawn_file_actions_init(actions);
                    posix_spawn_file_actions_addchdir_np(actions, path);
                    // In the child, the slave device is opened as descriptor 0 and copied to 1 and
                    // 2, so standard input, output and error all use the pty; closing the
                    // inherited master and slave descriptors leaves the child no copy of either.
                    posix_spawn_file_actions_addopen(actions, 0, name, O_RDWR, 0);
                    posix_spawn_file_actions_adddup2(actions, 0, 1);
                    posix_spawn_file_actions_adddup2(actions, 0, 2);
                    posix_spawn_file_actions_addclose(actions, _MasterPty);
                    posix_spawn_file_actions_addclose(actions, slave);
                    posix_spawnattr_init(attributes);
                    posix_spawnattr_setflags(attributes, OperatingSystem.IsLinux() ? POSIX_SPAWN_SETSID_LINUX : POSIX_SPAWN_SETSID);
                    error = posix_spawnp(out _, argv[0], actions, attributes, argvArray, envArray);
                    posix_spawn_file_actions_destroy(actions);
                    posix_spawnattr_destroy(attributes);
                    // The parent no longer needs its slave descriptor once the child opens its
                    // own.
                    close(slave);
                }
                // Every unmanaged buffer is freed whether or not the spawn ran. The zero
                // terminators in env and argv pass through FreeCoTaskMem too, which ignores a zero
                // pointer.
                foreach (nint pointer in env.Concat(argv).Append(path).Append(name).Append(actions).Append(attributes).Append(envArray).Append(argvArray))
                    Marshal.FreeCoTaskMem(pointer);

                if (error == -1)
                {
                    Span<byte> data = Encoding.Latin1.GetBytes("FAIL, CAN'T OPEN PTY!\r\n*** openpty error.\r\n");
                    _terminal?.ParseData(data);
                    throw new FailException(CompletionCode.FAIL);
                }

                // A spawn failure closes the master here, because no stream owns it yet.
                if (error != 0)
                {
                    close(_MasterPty);
                    Span<byte> data = Encoding.Latin1.GetBytes("FAIL, CAN'T LAUNCH SHELL!\r\n*** exec error.\r\n");
                    _terminal?.ParseData(data);
                    throw new FailException(CompletionCode.FAIL);
                }


                // One stream owns the pty: it is closed once, at the end of the session.
                FileStream pty = new FileStream(new SafeFileHandle(_MasterPty, true), FileAccess.ReadWrite, 0);
                // The terminal writes keyboard input to this same stream and reports size changes
                // through the callback.
                _terminal.SetServer(pty,
                                    (width, height) => { SizeCallback((uint)width, (uint)height); });
                _upper.Connected();

                await Task.Delay(100);
                // Returns when the shell's output ends, the loop is stopped, or a graceful
                // cancellation ends the read.
                await StreamerTaskAsync(pty);
            }
            catch
            {
                // Every failure ends here, including a hard cancel rethrown by the read loop; the
                // finally block still detaches the terminal and reports Disconnected.
                _Quit = 1;
            }
            finally
            {
               
                _terminal?.SetServer(null, null);
                _upper.Disconnected();

            }
        }

        /// <summary>
        /// ParseData returns how many bytes it consumed, and only that prefix is deleted.
        /// Unconsumed bytes at the end stay in the buffer and are parsed together with the next
        /// read.
        /// </summary>
        async Task StreamerTaskAsync(Stream stream)
        {
            try
            {
                WorkBuffer buf = new WorkBuffer(4000);

                try
                {
                    while (_Quit == 0)
                    {
                        Memory<byte> mOut = buf.AvailableMemory();
                        // A read of 0 bytes means end of stream and ends the loop.
                        int n = await stream.ReadAsync(mOut, _upper.Combined.Token);
                        if (n == 0)
                            break;
                        buf.AvailableCommit(n);

                        int done = _terminal.ParseData(buf);
                        buf.Delete(0, done);
                    }
                }
                catch (OperationCanceledException)
                {
                    // If Cancel was requested the exception is rethrown; any other cancellation of
                    // the combined token is treated as a graceful end of the session.
                    if (_upper.Cancel.IsCancellationRequested)
                        throw;
                    // look for graceful, ignore exception
                }
            }
            finally
            {
                // Disposing the stream closes the pty master, since its SafeFileHandle owns the
                // descriptor.
                await stream.DisposeAsync();
            }
        }

        /// <summary>
        /// Parses whitespace-separated NAME=VALUE tokens all or nothing. Any token that does not
        /// split into two nonempty parts empties the result: 'A=1 B=2' gives two entries, while
        /// 'A=1 B' gives none. A repeated name makes Add throw.
        /// </summary>
        Dictionary<String, String> MakeEnvVarDictionary(string envVar)
        {
            String s = envVar;
            Dictionary<string, string> environmentVariables = new Dictionary<string, string>();
            foreach(var variable in s.Split())
            {
                var temp = variable.Split('=', StringSplitOptions.RemoveEmptyEntries);
                if(temp.Length != 2)
                {
                    environmentVariables.Clear();
                    return environmentVariables;
                }
                environmentVariables.Add(temp[0], temp[1]);
            }
            return environmentVariables;
        }

        /// <summary>
        /// Runs a program with redirected standard streams, copying pStdIn to its input and its
        /// output and error to the given streams, then waits for it to exit; every exception is
        /// swallowed.
        /// </summary>
        async void LaunchProcessWithStreamsAsync(string pProgramme, string? pArgumentDos, IDictionary<String, String?> pEnvironment, Stream? pStdIn, Stream? pStdOut, Stream? pStdErr)
        {
            try
            {
                ProcessStartInfo info = new ProcessStartInfo()
                {
                    FileName = pProgramme,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    Arguments = pArgumentDos,
                };
                // Precedence, lowest first: this process's environment, then pEnvironment, then
                // the fixed terminal and directory variables set below, which overwrite both.
                foreach (System.Collections.DictionaryEntry def in Environment.GetEnvironmentVariables())
                {
                    string key = (def.Key.ToString() ?? "");
                    info.Environment[key] = def.Value?.ToString();
                }

                foreach (var pair in pEnvironment)
                {
                    string key = (pair.Key.ToString() ?? "");
                    info.Environment[key] = pair.Value?.ToString();
                }

                info.Environment["LINES"] = "25";
                info.Environment["COLUMNS"] = "80";
                info.Environment["LANG"] = "en_EN.UTF-8";
                info.Environment["TERM"] = "xterm-256color";

                // HOME, PWD and OLDPWD all point at the terminal directory, or at '/' when the
                // setting is null.
                string? dir = _upper.String(CoreString.TerminalDirectory);
                if (dir == null)
                    dir = "/";

                info.Environment["HOME"] = dir;
                info.Environment["PWD"] = dir;
                info.Environment["OLDPWD"] = dir;

                // A missing stream becomes Stream.Null, so input is empty and output is discarded.
                if (pStdIn == null)
                    pStdIn = Stream.Null;
                if (pStdOut == null)
                    pStdOut = Stream.Null;
                if (pStdErr == null)
                    pStdErr = Stream.Null;

                _shellProcess = new Process
                {
                    StartInfo = info
                };
                // The process object is disposed when this method leaves, while _shellProcess
                // still refers to it.
                using var process = _shellProcess;
                _shellProcess.Start();
                var taskStdIn = Task.Run(async () =>
                {
                    try
                    {
                        await pStdIn.CopyToAsync(_shellProcess.StandardInput.BaseStream);
                    }
                    catch
                    {
                        // ignore
                    }
                    finally
                    {
                        // Closing standard input after the copy, even a failed one, gives the
                        // program end of file.
                        _shellProcess.StandardInput.Close();
                    }
                });
                var taskStdOut = Task.Run(async () =>
                {
                    await _shellProcess.StandardOutput.BaseStream.CopyToAsync(pStdOut);
                    await pStdOut.FlushAsync();
                });
                var taskStdErr = Task.Run(async () =>
                {
                    await _shellProcess.StandardError.BaseStream.CopyToAsync(pStdErr);
                    await pStdErr.FlushAsync();
                });
                // WaitForExit blocks the calling thread; the copy tasks are awaited afterwards, so
                // remaining output is flushed to the target streams.
                _shellProcess.WaitForExit();
                await Task.WhenAll(taskStdIn, taskStdOut, taskStdErr);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns at once; the session runs on the thread pool and reports through Upper's
        /// Connected and Disconnected.
        /// </summary>
        public void Connect()
        {
            _terminal.Init();

            Task.Run(PerformSessionAsync);
        }
        /// <summary>
        /// Only signals the Graceful token; the session unwinds in its own task.
        /// </summary>
        public void Disconnect()
        {
            _upper.Graceful.Cancel();
        }
    }
}
