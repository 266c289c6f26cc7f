using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Daldevel.RemoteConnections.IPC;
using Daldevel.Rpc.Rpc;

namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// The helper process that runs an RDP session for the application. The two talk over Daldevel.Rpc on a named pipe:
    /// the application calls the session through RDPProxy, the helper calls back on RDMProxy; frames go through shared
    /// memory named after ID.
    /// </summary>
    public class RDPProcess : IDisposable
    {
        public const string HelperName = "Daldevel.RemoteConnections.Helper";

        private static readonly TimeSpan LaunchTimeout = TimeSpan.FromSeconds(60);

        private readonly string path;
        private readonly object statusLock = new object();
        private Process process;
        private Server server;
        private bool connected;

        public RDPProcess(string? overridePath)
        {
            path = string.IsNullOrEmpty(overridePath) ? Path.Combine(AppContext.BaseDirectory, HelperName + ".dll") : overridePath;
        }

        public string ID { get; } = Guid.NewGuid().ToString("N");

        public bool Connected => connected;

        public RDMProxy RDMProxy { get; } = new RDMProxy();

        public IRDPProxy RDPProxy { get; private set; }

        public EventHandler OnConnectionStatusChangeCallback { get; set; }

        public OutputReceivedHandler OnOutputReceivedCallback { get; set; }

        public bool Launch(bool disableLogging)
        {
            var pipe = $"daldevel-rdp-{ID}";
            using var ready = new ManualResetEventSlim();

            RDMProxy.ClientConnectedCallback = ready.Set;
            server = new Server(new PipeServerSettings(pipe));
            server.RegisterCallee(RDMProxy);
            server.OnDisconnection += _ => SetConnected(false);

            var info = path.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                ? new ProcessStartInfo(System.Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { ArgumentList = { path } }
                : new ProcessStartInfo(path);
            info.ArgumentList.Add("--pipe");
            info.ArgumentList.Add(pipe);
            info.ArgumentList.Add("--id");
            info.ArgumentList.Add(ID);
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            if (disableLogging)
            {
                info.Environment["WLOG_LEVEL"] = "OFF";
            }

            try
            {
                process = new Process { StartInfo = info, EnableRaisingEvents = true };
                process.OutputDataReceived += (_, e) => Output(e.Data, false);
                process.ErrorDataReceived += (_, e) => Output(e.Data, true);
                process.Exited += (_, _) => SetConnected(false);
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is InvalidOperationException)
            {
                Output(e.Message, true);
                server.Close();
                return false;
            }

            var end = DateTime.UtcNow + LaunchTimeout;
            try
            {
                while (!ready.Wait(100))
                {
                    if (process.HasExited || DateTime.UtcNow > end)
                    {
                        Stop();
                        server.Close();
                        return false;
                    }
                }
            }
            finally
            {
                RDMProxy.ClientConnectedCallback = null;
            }

            RDPProxy = server.InstanciateProxy<IRDPProxy>();
            SetConnected(true);
            return true;
        }

        /// <summary>
        /// Asks the helper to end: it ends its session and exits when the application closes the link.
        /// </summary>
        public void Shutdown()
        {
            server?.Close();
        }

        public void Stop()
        {
            try
            {
                if (process != null && !process.WaitForExit(5000))
                {
                    process.Kill();
                    process.WaitForExit();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }

        public void Dispose()
        {
            Shutdown();
            Stop();
            process?.Dispose();
            process = null;
            RDMProxy.Dispose();
        }

        private void Output(string line, bool isError)
        {
            if (line != null)
            {
                OnOutputReceivedCallback?.Invoke(line, isError);
            }
        }

        private void SetConnected(bool value)
        {
            lock (statusLock)
            {
                if (connected == value)
                {
                    return;
                }
                connected = value;
            }

            OnConnectionStatusChangeCallback?.Invoke(this, EventArgs.Empty);
        }
    }
}
