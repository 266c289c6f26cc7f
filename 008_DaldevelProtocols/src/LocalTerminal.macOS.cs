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
        Process? _shellProcess;

        Int32 _MasterPty = -1;

        Byte _Quit;
        
        [DllImport("libc", SetLastError = true)]
        static extern int setenv(string name, string? value, int overwrite);

        [DllImport("libc")]
        static extern int setenv(nint name, nint value, int overwrite);

        [DllImport("libc")]
        static extern int chdir(nint path);

        [DllImport("libc")]
        static extern void _exit(int status);
        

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

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct Winsize
        {
            public ushort ws_row;

            public ushort ws_col;

            public ushort ws_xpixel;

            public ushort ws_ypixel;
        }

        private const nuint TIOCSWINSZ = 0x80087467; // Window size

        private const nuint TIOCSWINSZ_LINUX = 0x5414;

        private const ulong TIOCSCTTY = 0x20007484; // Make controlling terminal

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

                String? currentPath = _upper.String(CoreString.TerminalDirectory);
                if (String.IsNullOrEmpty(currentPath))
                    currentPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

                var envVars = new Dictionary<string, string>();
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

                List<string> argumentsOriginal = Helper.SplitCommandLine(shell);
                argumentsOriginal.Add(null);

                Winsize win = new()
                {
                    ws_row = (UInt16) _terminal.InitialSize.H,
                    ws_col = (UInt16) _terminal.InitialSize.W
                };
                // The forked child has this thread alone: it runs no managed code that allocates, compiles or binds,
                // so its strings are in native memory and its calls are bound before the fork.
                nint path = Marshal.StringToCoTaskMemUTF8(currentPath);
                nint[] env = envVars.SelectMany(pair => new[] { Marshal.StringToCoTaskMemUTF8(pair.Key), Marshal.StringToCoTaskMemUTF8(pair.Value) }).ToArray();
                nint[] argv = argumentsOriginal.Select(Marshal.StringToCoTaskMemUTF8).ToArray();
                nint argvArray = Marshal.AllocCoTaskMem(argv.Length * nint.Size);
                Marshal.Copy(argv, 0, argvArray, argv.Length);
                byte[] failure = Encoding.Latin1.GetBytes("FAIL, CAN'T LAUNCH SHELL!\r\n*** exec error.\r\n");
                foreach (Delegate call in new Delegate[] { new Func<nint, int>(chdir), new Func<nint, nint, int, int>(setenv), new Func<nint, nint, int>(execvp), new Func<int, byte[], int, int>(write), new Action<int>(_exit) })
                    Marshal.Prelink(call.Method);

                int pid = forkpty(out _MasterPty, 0, 0, ref win);
                if (pid != 0)
                {
                    foreach (nint pointer in env.Concat(argv).Append(path).Append(argvArray))
                        Marshal.FreeCoTaskMem(pointer);
                }
                if (pid == -1)
                {
                    Span<byte> data = Encoding.Latin1.GetBytes("FAIL, CAN'T OPEN PTY!\r\n*** forkpty error.\r\n");
                    _terminal?.ParseData(data);
                    throw new FailException(CompletionCode.FAIL);
                }

                if (pid == 0)
                {
                    // Its standard output is the pty: the failure shows on the session's screen, then the child ends.
                    if (chdir(path) == 0)
                    {
                        for (int i = 0; i < env.Length; i += 2)
                        {
                            setenv(env[i], env[i + 1], 1);
                        }

                        execvp(argv[0], argvArray);
                    }

                    write(1, failure, failure.Length);
                    _exit(1);
                }


                // One stream owns the pty: it is closed once, at the end of the session.
                FileStream pty = new FileStream(new SafeFileHandle(_MasterPty, true), FileAccess.ReadWrite, 0);
                _terminal.SetServer(pty,
                                    (width, height) => { SizeCallback((uint)width, (uint)height); });
                _upper.Connected();

                await Task.Delay(100);
                await StreamerTaskAsync(pty);
            }
            catch
            {
                _Quit = 1;
            }
            finally
            {
               
                _terminal?.SetServer(null, null);
                _upper.Disconnected();

            }
        }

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
                    if (_upper.Cancel.IsCancellationRequested)
                        throw;
                    // look for graceful, ignore exception
                }
            }
            finally
            {
                await stream.DisposeAsync();
            }
        }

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

                string? dir = _upper.String(CoreString.TerminalDirectory);
                if (dir == null)
                    dir = "/";

                info.Environment["HOME"] = dir;
                info.Environment["PWD"] = dir;
                info.Environment["OLDPWD"] = dir;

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
                _shellProcess.WaitForExit();
                await Task.WhenAll(taskStdIn, taskStdOut, taskStdErr);
            }
            catch
            {
            }
        }

        public void Connect()
        {
            _terminal.Init();

            Task.Run(PerformSessionAsync);
        }
        public void Disconnect()
        {
            _upper.Graceful.Cancel();
        }
    }
}
