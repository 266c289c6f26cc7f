/*
 * Sends a port-knock sequence to one host. BeginKnock checks the sequence, copies Host, Interval,
 * InternetProtocol and VerboseLevel into numbered rows of the shared Upper store, and starts
 * DoKnockAsync on the thread pool. DoKnockAsync reads those rows back and resolves the host. It
 * then knocks on each port in order, with a TCP connect attempt or an empty UDP datagram, and
 * waits the interval after each knock. Results come back through Upper callbacks: a reported
 * failure lands in DisconnectionReason, and the final Connected signal raises Completed.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Daldevel.Protocols.Core;

namespace Daldevel.Protocols
{
    public sealed class PortKnockClient: IDisposable
    {
        /// <summary>
        /// Setup writes these rows and DoKnockAsync reads them, so both sides must use the same
        /// constant with the same kind of call, SetString/String or SetValue/Value.
        /// </summary>
        private const int HostStringRow = 2;
        private const int InternetProtocolValueRow = 23;
        private const int KnockIntervalValueRow = 26;

        /// <summary>
        /// Raised on the CONNECTED callback, which DoKnockAsync sends after the sequence finishes
        /// and also after a failure, so handlers should look at DisconnectionReason.
        /// </summary>
        public event EventHandler Completed;
        public event LogEventHandler Log;

        public Exception DisconnectionCause => upper.LastException;
        /// <summary>
        /// BeginKnock resets this to SUCCESS, and each RESULT callback overwrites it with the
        /// reported code.
        /// </summary>
        public CompletionCode DisconnectionReason { get; private set; }

        public enum PortType
        {
            TCP = 0,
            UDP = 1,
        }

        /// <summary>
        /// One step of the sequence, sent to the resolved host address. Port is not checked here.
        /// </summary>
        public class Knock
        {
            public Knock(PortType type, int port)
            {
                this.Type = type;
                this.Port = port;
            }

            public int Port { get; set; }
            public PortType Type { get; set; }
        }

        private readonly Upper upper;
        public NetworkFamilyHint InternetProtocol { get; set; }
        public int Interval { get; set; }
        public string Host { get; set; }
        public Knock[] KnockSequence { get; set; }
        public int VerboseLevel { get; set; }

        public PortKnockClient()
        {
            this.upper = new Upper(OnCallback);
            InternetProtocol = NetworkFamilyHint.IPV_ANY;
            Interval = 1000; // Default 1 second between knocks
        }

        ~PortKnockClient()
        {
            Dispose();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Works only from the Upper rows written by Setup, plus the sequence passed in. Any
        /// exception, FailException included, stops the remaining knocks and goes to
        /// upper.SendResult.
        /// </summary>
        private async Task DoKnockAsync(Knock[] sequence)
        {
            try
            {
                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose($"Starting Port Knocking, verbose level: {upper.VerboseLevel}");
                }

                // A null or empty host fails with FAIL_INVALID_ARG before any name lookup.
                string host = upper.String(HostStringRow, 0);

                if (string.IsNullOrEmpty(host))
                {
                    upper.LogMessage("No host provided");
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG);
                }

                // Setup stored the enum as an int, so the value is cast to int and then back to
                // NetworkFamilyHint. For example, IPV_ANY goes round trip unchanged.
                NetworkFamilyHint internetProtocol = (NetworkFamilyHint)(int)upper.Value(InternetProtocolValueRow, 0);
                var address = await host.GetIPAddressAsync(internetProtocol);

                if (address == null)
                {
                    throw new FailException(CompletionCode.FAIL_HOST_NOT_FOUND, "Unable to resolve host address");
                }

                if (upper.VerboseLevel > 0)
                {
                    string addressText = address.ToString();
                    // When Host is already a literal address, its text equals the resolved
                    // address, so it is logged once instead of twice.
                    if (host == addressText)
                    {
                        upper.LogVerbose("Knock address: " + host);
                    }
                    else
                    {
                        upper.LogVerbose($"Knock address: {host} ({addressText})");
                    }
                }

                // The interval is in milliseconds and is passed to Task.Delay. The default of 1000
                // gives a one-second gap.
                int interval = (int)upper.Value(KnockIntervalValueRow, 0);

                foreach (Knock knock in sequence)
                {
                    Socket socket;

                    if (knock.Type == PortType.TCP)
                    {
                        if (upper.VerboseLevel > 0)
                        {
                            upper.LogVerbose($"Knock TCP: {knock.Port}");
                        }

                        // The knock is the connection attempt itself. The connect is started, a 1
                        // ms delay follows, and then Dispose closes the socket without waiting for
                        // the attempt to finish.
                        socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                        socket.ConnectAsync(address, knock.Port);
                        await Task.Delay(1);
                        socket.Dispose();
                    }
                    else
                    {
                        if (upper.VerboseLevel > 0)
                        {
                            upper.LogVerbose($"Knock UDP: {knock.Port}");
                        }

                        // A zero-length datagram: the port receives a packet but no payload.
                        socket = new Socket(SocketType.Dgram, ProtocolType.Udp);
                        socket.SendToAsync(new ArraySegment<byte>([]), new System.Net.IPEndPoint(address, knock.Port));
                        await Task.Delay(1);
                        socket.Dispose();
                    }

                    // The pause also follows the last knock, so with the default the run ends
                    // about one second after the final knock.
                    await Task.Delay(interval);
                }
            }
            catch (Exception e)
            {
                upper.SendResult(e);
            }

            // Reached on both the success path and the failure path.
            upper.Connected();
        }

        /// <summary>
        /// A null or empty KnockSequence returns FAIL_INVALID_ARG and starts nothing. Otherwise it
        /// returns SUCCESS at once, and the outcome arrives later through Completed and
        /// DisconnectionReason.
        /// </summary>
        public CompletionCode BeginKnock()
        {
            if (KnockSequence == null || KnockSequence.Length == 0)
            {
                return CompletionCode.FAIL_INVALID_ARG;
            }

            Setup(upper);
            DisconnectionReason = CompletionCode.SUCCESS;

            // The task is discarded and never awaited here, so DoKnockAsync must catch its own
            // exceptions, which it does.
            _ = Task.Run(() => DoKnockAsync(KnockSequence));

            return CompletionCode.SUCCESS;
        }

        /// <summary>
        /// Routes Upper callbacks. LOG goes to the Log event, CONNECTED raises Completed and RESULT
        /// records the code. Other method ids are ignored.
        /// </summary>
        private void OnCallback(Callback args)
        {
            switch (args.MethodId)
            {
                case Callback.Method.LOG:
                    OnLog((CallbackLog)args);
                    break;

                case Callback.Method.CONNECTED:
                    // The delegate is copied to a local so that an unsubscribe between the null
                    // check and the call cannot turn it null.
                    EventHandler handler = Completed;

                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                    break;

                case Callback.Method.RESULT:
                    DisconnectionReason = ((CallbackResult)args).Result;
                    break;
            }
        }

        private void OnLog(CallbackLog logArgs)
        {
            Log?.Invoke(this, logArgs.Type, logArgs.Text);
        }

        private void Setup(Upper upper)
        {
            // Clearing first keeps rows from an earlier run from reaching the new one.
            upper.Clear();
            upper.SetString(HostStringRow, this.Host);
            upper.SetValue(KnockIntervalValueRow, this.Interval);
            upper.SetValue(InternetProtocolValueRow, (int)this.InternetProtocol);
            upper.VerboseLevel = this.VerboseLevel;
        }
    }
}
