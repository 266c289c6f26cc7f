/*
 * Runs a proxy tunnel session as a state machine with the states Idle, Connecting and Connected.
 * Connect copies the public properties into numbered string and value rows of the shared Upper
 * store, creates a ProxyTunnelCore over that store and runs its DoSessionAsync on the thread pool.
 * Connect returns at once. The session reports back through OnCallback: CONNECTED moves to
 * Connected and picks up the local port, RESULT records a termination code and ends an attempt
 * still Connecting, and DISCONNECTED returns to Idle. Disconnect asks for a graceful stop and
 * forces cancellation 500 ms later.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Daldevel.Protocols.Core;

namespace Daldevel.Protocols {
    public class ProxyTunnel: IDisposable
    {
        /// <summary>
        /// Setup writes each property to the row named here. String rows and value rows are written
        /// with different calls, so for example HostStringRow 2 and ProxyPortValueRow 2 do not
        /// collide.
        /// </summary>
        private const int UserStringRow = 1;
        private const int HostStringRow = 2;
        private const int ProxyHostStringRow = 5;
        private const int ProxyUserStringRow = 6;
        private const int ProxyPasswordStringRow = 7;
        private const int SshKeyPathStringRow = 9;
        private const int SshKeyPasswordStringRow = 10;
        private const int LocalHostStringRow = 11;
        private const int SshKeyDataStringRow = 22;
        private const int SshCertificateDataStringRow = 59;

        private const int PortValueRow = 1;
        private const int ProxyPortValueRow = 2;
        private const int ProxyTypeValueRow = 3;
        private const int ProxyResolveHintValueRow = 4;
        private const int LocalPortValueRow = 15;

        public event CompletedHandler Completed;
        public event EventHandler Disconnected;
        public event InteractiveHandler Interactive;
        public event LogEventHandler Log;
        public event SshServerAuthenticationHandler SshServerAuthentication;

        public enum State {
            Idle,
            Connecting,
            Connected
        }

        /// <summary>
        /// A new core is created by each Connect and set to null on DISCONNECTED. OnConnected reads
        /// the port it ended up on.
        /// </summary>
        private ProxyTunnelCore core;
        /// <summary>
        /// A backing field lets the LocalPort setter ignore writes outside Idle and lets
        /// OnConnected store the port the core reports.
        /// </summary>
        private int localPort;
        private State state;
        private readonly Upper upper;

        public ProxyTunnel()
        {
            this.upper = new Upper(OnCallback);
            this.TransferBufferSize = 50000;

            state = State.Idle;
        }

        public State ConnectionState => state;

        public Exception DisconnectionCause => upper.LastException;

        public string Host
        {
            get;
            set;
        }

        public string LocalHost
        {
            get;
            set;
        }

        /// <summary>
        /// Writes made while Connecting or Connected are dropped without notice. Whatever value
        /// went into Setup, after CONNECTED this returns core.LocalPort.
        /// </summary>
        public int LocalPort
        {
            get => localPort;
            set
            {
                if (state == State.Idle)
                {
                    localPort = value;
                }
            }
        }

        public SecretString Password
        {
            get;
            set;
        }

        public int Port
        {
            get;
            set;
        }

        public string ProxyHost
        {
            get;
            set;
        }

        public SecretString ProxyPassword
        {
            get;
            set;
        }

        public int ProxyPort
        {
            get;
            set;
        }

        public ProxyResolveHint ProxyResolveHint
        {
            get;
            set;
        }

        public ProxyType ProxyType
        {
            get;
            set;
        }

        public string ProxyUser
        {
            get;
            set;
        }

        public string SshKeyData
        {
            get;
            set;
        }

        public string SshCertificateData
        {
            get;
            set;
        }

        public SecretString SshKeyPassword
        {
            get;
            set;
        }

        public string SshKeyPath
        {
            get;
            set;
        }

        /// <summary>
        /// Every RESULT callback sets this, in any state, so after a disconnect it holds the last
        /// code reported.
        /// </summary>
        public CompletionCode TerminationCode
        {
            get;
            private set;
        }

        public int TransferBufferSize
        {
            get;
            set;
        }

        public string User
        {
            get;
            set;
        }

        public bool Verbose
        {
            get;
            set;
        }

        /// <summary>
        /// Connect also returns FAIL_ALREADY_CONNECTED while the state is Connecting. The state
        /// becomes Connecting before the task starts because OnResult only acts in that state. If a
        /// fast RESULT came back first, it would otherwise be recorded without raising Completed or
        /// returning to Idle.
        /// </summary>
        public CompletionCode Connect()
        {
            if (state != State.Idle)
            {
                return CompletionCode.FAIL_ALREADY_CONNECTED;
            }

            core = new ProxyTunnelCore(upper);
            Setup(upper);

            state = State.Connecting;

            _ = Task.Run(core.DoSessionAsync);

            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// The state does not change here; it goes back to Idle only when the DISCONNECTED callback
        /// arrives. The second token is cancelled after 500 ms whether or not the graceful stop has
        /// finished.
        /// </summary>
        public void Disconnect()
        {
            if (state == State.Idle)
            {
                return;
            }

            upper.Graceful.Cancel();
            upper.Cancel.CancelAfter(TimeSpan.FromMilliseconds(500));
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Unknown method ids are ignored. For server authentication, the handler's decision is
        /// written into the callback object's Response.
        /// </summary>
        private void OnCallback(Callback args)
        {
            switch (args.MethodId)
            {
                case Callback.Method.CONNECTED:
                    OnConnected();
                    break;

                case Callback.Method.RESULT:
                    OnResult(((CallbackResult)args).Result);
                    break;

                case Callback.Method.DISCONNECTED:
                    OnDisconnected();
                    break;

                case Callback.Method.LOG:
                    if (args is CallbackLog logArgs)
                    {
                        OnLog(logArgs.Type, logArgs.Text);
                    }
                    break;

                case Callback.Method.SSH_SERVER_AUTHENTICATION:
                    if (args is CallbackSshServerAuthentication sshServerAuthenticationArgs)
                    {
                        sshServerAuthenticationArgs.Response = OnSshServerAuthentication(sshServerAuthenticationArgs.Code, sshServerAuthenticationArgs.FingerPrint);
                    }
                    break;

                case Callback.Method.INTERACTIVE:
                    OnInteractive(((CallbackInteractive)args).Interactive);
                    break;
            }
        }

        private void OnConnected()
        {
            // The state and port are updated before Completed fires, so handlers already see
            // Connected and the real local port.
            state = State.Connected;
            localPort = core.LocalPort;
            Completed?.Invoke(this, CompletionCode.SUCCESS);
        }

        private void OnDisconnected()
        {
            // The state is Idle before Disconnected is raised, so a handler can call Connect again
            // right away.
            state = State.Idle;
            core = null;
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        private void OnInteractive(Interactive interactive)
        {
            this.Interactive?.Invoke(this, interactive);
        }

        private void OnLog(LogType logType, string text)
        {
            Log?.Invoke(this, logType, text);
        }

        /// <summary>
        /// A RESULT while Connecting is the end of the attempt, so the state returns to Idle and
        /// Completed carries the code. For example, a failed connect raises Completed with that
        /// failure code. After Connected, the code is only stored, and the end of the session is
        /// reported through Disconnected.
        /// </summary>
        private void OnResult(CompletionCode code)
        {
            TerminationCode = code;

            if (state != State.Connecting)
            {
                return;
            }

            state = State.Idle;
            Completed?.Invoke(this, code);
        }

        private SshServerAuthenticationResponse OnSshServerAuthentication(SshServerAuthenticationCode code, string fingerPrint)
        {
            SshServerAuthenticationHandler handler = this.SshServerAuthentication;

            // With no subscriber, the server key is not accepted and ABORT is returned.
            if (handler == null)
            {
                return SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_ABORT;
            }

            return handler.Invoke(this, code, fingerPrint);
        }

        private void Setup(Upper upper)
        {
            // Clearing first keeps rows from an earlier session from reaching the new one.
            // localPort is the field value, and Verbose maps to level 1 or 0.
            upper.Clear();
            upper.SetString(HostStringRow, this.Host);
            upper.SetString(LocalHostStringRow, this.LocalHost);
            upper.SetString(ProxyHostStringRow, this.ProxyHost);
            upper.SetString(ProxyPasswordStringRow, this.ProxyPassword);
            upper.SetString(SshCertificateDataStringRow, this.SshCertificateData);
            upper.SetString(SshKeyDataStringRow, this.SshKeyData);
            upper.SetString(ProxyUserStringRow, this.ProxyUser);
            upper.SetString(SshKeyPasswordStringRow, this.SshKeyPassword);
            upper.SetString(SshKeyPathStringRow, this.SshKeyPath);
            upper.SetString(UserStringRow, this.User);
            upper.SetValue(LocalPortValueRow, localPort);
            upper.SetValue(PortValueRow, this.Port);
            upper.SetValue(ProxyPortValueRow, this.ProxyPort);
            upper.SetValue(ProxyResolveHintValueRow, (int)this.ProxyResolveHint);
            upper.SetValue(ProxyTypeValueRow, (int)this.ProxyType);
            upper.VerboseLevel = Verbose ? 1 : 0;
        }
    }
}
