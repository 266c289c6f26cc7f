/*
 * Runs a client-side Telnet session: it opens a direct, proxied or gateway-wrapped connection,
 * negotiates options, can fill in a user name and password, and relays bytes between the socket
 * and a terminal. DoSessionAsync drives the session. The input loop reads socket data,
 * ParseDataAsync splits it into Telnet commands and terminal text, and ProcessConnectionAsync
 * advances the sign-in each time new text or a NEW-ENVIRON request arrives. Outgoing bytes are
 * appended to a shared output buffer under outputLock, which is then queued on outputQueue and
 * written by WriteLoopAsync; an empty buffer ends that loop. Keystrokes come back from the
 * terminal through the nested TelnetStream, which echoes them locally when the server does not,
 * escapes IAC and queues them.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Net.Http;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;

namespace Daldevel.Protocols.Core
{
    /// <summary>
    /// One instance serves one session. Option states, sign-in flags and the pending output buffer
    /// are instance fields shared by the input loop, the write loop and TelnetStream.Write; output
    /// is guarded by outputLock, and calls into the terminal lock on the terminal object itself.
    /// </summary>
    class Telnet
    {
        // Command codes, option codes and option values from RFC 854/855 and others

        // Command codes.
        private const byte IAC = 255;
        private const byte DONT = 254;
        private const byte DO = 253;
        private const byte WONT = 252;
        private const byte WILL = 251;
        /// <summary>
        /// SB opens a suboption whose payload runs until the two-byte pair IAC SE;
        /// ParseSubOptionAsync searches for that pair rather than for SE alone.
        /// </summary>
        private const byte SB = 250;
        private const byte SE = 240;

        /* Go ahead.  */
        private const byte GA = 249;

        /* Erase Line.  */
        private const byte EL = 248;

        /* Erase character.  */
        private const byte EC = 247;

        /* Are You There.  */
        private const byte AYT = 246;

        /* Abort output.  */
        private const byte AO = 245;

        /* Interrupt Process.  */
        private const byte IP = 244;

        /* Break.  */
        private const byte BREAK = 243;

        /* Data Mark.  */
        private const byte DM = 242;

        /* No Operation.  */
        private const byte NOP = 241;

        private const byte EOR = 239;

        private const byte ABORT = 238;

        private const byte SUSP = 237;

        /* Telnet End of File character.  */
        private const byte telnetEOF = 236;

        // Option codes.
        private const byte optionBinaryTransmission = 0;
        private const byte optionEcho = 1;
        private const byte optionSuppressGoAhead = 3;
        private const byte optionTerminalType = 24;
        private const byte optionTerminalSpeed = 32;
        private const byte optionAuthenticate = 37;
        private const byte optionNewEnvironment = 39;
        private const byte optionNegotiateAboutWindowSize = 31;

        // Option values and properties.
        private const byte optionOff = 0;
        private const byte optionOn = 1;
        /// <summary>
        /// Pending-request states. A WILL or WONT we sent and that still awaits DO or DONT is kept
        /// in Option.value. A DO or DONT we sent and that still awaits WILL or WONT is kept in
        /// Option.remoteValue.
        /// </summary>
        private const byte optionWillRequest = 16;
        private const byte optionWontRequest = 17;
        private const byte optionDoRequest = 32;
        private const byte optionDontRequest = 33;

        // Special option values.
        private const byte optionNewEnvironmentIs = 0;
        /// <summary>
        /// In a NEW-ENVIRON payload the IS/SEND/INFO subcommand byte comes first and the
        /// VAR/VALUE/ESC/USERVAR type bytes come later, so their values overlap without clashing.
        /// </summary>
        private const byte optionNewEnvironmentSend = 1;
        private const byte optionNewEnvironmentInfo = 2;
        private const byte optionNewEnvironmentVar = 0;
        private const byte optionNewEnvironmentValue = 1;
        private const byte optionNewEnvironmentEsc = 2;
        private const byte optionNewEnvironmentUserVar = 3;
        private const byte optionTerminalTypeIs = 0;
        private const byte optionTerminalTypeSend = 1;
        private const byte optionTerminalSpeedIs = 0;
        private const byte optionTerminalSpeedSend = 1;

        /// <summary>
        /// Negotiation state for one option code. value is this side's state, changed by received
        /// DO/DONT; remoteValue is the peer's state, changed by received WILL/WONT. Both start at
        /// 0, which is optionOff.
        /// </summary>
        class Option
        {
            public byte value;
            public byte remoteValue;
        }

        /// <summary>
        /// Set from the host name property in DoSessionAsync and passed to the interactive
        /// user-name and password requests.
        /// </summary>
        private string host = string.Empty;
        private readonly Upper upper;
        private readonly Terminal terminal;
        /// <summary>
        /// One entry for every possible option byte, so options[option] can be indexed with any
        /// received code.
        /// </summary>
        private readonly Option[] options = new Option[256];

        /// <summary>
        /// outputBuffers recycles buffers and outputQueue feeds WriteLoopAsync. A zero-size buffer
        /// on the queue is the stop signal, which is why the input loop never queues an empty
        /// output.
        /// </summary>
        private readonly WorkBufferPool              outputBuffers = new WorkBufferPool();
        private readonly AsyncFifo<WorkBuffer>       outputQueue = new AsyncFifo<WorkBuffer>();

        /// <summary>
        /// Pending output filled by Send. It is swapped for a fresh pool buffer whenever it is
        /// queued, so read or replace it only while holding outputLock.
        /// </summary>
        private WorkBuffer output;
        private readonly object outputLock = new object();

        /// <summary>
        /// Progress flags for the sign-in sequence in ProcessConnectionAsync; this class sets each
        /// of them and never clears them.
        /// </summary>
        public bool isOptionsSent;
        public bool isPasswordSent;
        public bool isUserNameSent;
        public bool isConnectedSent;

        /// <summary>
        /// True while the server has not agreed to echo; TelnetStream.Write then echoes keystrokes
        /// to the terminal. isLocalEchoSuspended hides typed text after a password prompt until the
        /// next carriage return.
        /// </summary>
        public bool isLocalEcho = true;
        public bool isLocalEchoSuspended;

        /// <summary>
        /// Set when the server accepts or requests NEW-ENVIRON. The user name can then go in an IS
        /// suboption instead of being typed at a prompt.
        /// </summary>
        public bool isNewEnvironmentAccepted;

        /// <summary>
        /// The prompt strings are matched against the end of received terminal text and are nulled
        /// once matched or when not configured. hasUser and hasPassword record whether credentials
        /// are configured at all.
        /// </summary>
        public bool hasReceivedTerminalData;
        public string userPrompt;
        public bool hasUser;
        public bool isUserPromptFound;
        public string passwordPrompt;
        public bool hasPassword;
        public bool isPasswordPromptFound;

        /// <summary>
        /// Set when neither credentials nor prompts are configured. The session then counts as
        /// connected on the first terminal text, and a NEW-ENVIRON SEND gets an empty answer.
        /// </summary>
        public bool noAutoFill;

        /// <summary>
        /// Last window size sent. Both start at 0, and WriteWindowSizeAndAck sends only when the
        /// terminal size differs from these.
        /// </summary>
        private int columnCount;
        private int rowCount;

        /// <summary>
        /// Links the terminal to upper and fills the option table so no entry is null. It also
        /// takes the first output buffer, so Send can append before anything has been flushed.
        /// </summary>
        public Telnet(Terminal terminal, Upper upper)
        {
            this.terminal = terminal;
            this.upper = upper;
            this.upper.Terminal = terminal;

            for (int i = 0; i < options.Length; ++i)
            {
                options[i] = new Option();
            }

            output = outputBuffers.Get();
        }

        /// <summary>
        /// Requests immediate cancellation. If this interrupts a pending read, the input loop sees
        /// Cancel requested and turns the cancellation into FAIL_ABORTED.
        /// </summary>
        public void Abort()
        {
            upper.Cancel.Cancel();
        }

        /// <summary>
        /// Starts the session in the background and returns at once. The outcome comes back through
        /// upper (Connected, SendResult, Disconnected), not through a returned task.
        /// </summary>
        public void Connect()
        {
            _ = Task.Run(DoSessionAsync);
        }

        /// <summary>
        /// Requests the graceful stop first, then schedules the hard Cancel 500 ms later. The write
        /// loop and the EOF send wait only on Cancel, so this delay also ends them.
        /// </summary>
        public void Disconnect()
        {
            upper.Graceful.Cancel();
            upper.Cancel.CancelAfter(500);
        }

        /// <summary>
        /// Reads until the peer closes (a zero-length read) or cancellation. After each read
        /// ParseDataAsync consumes what it can, and only that prefix is deleted. A command split
        /// across reads, such as a lone IAC at the end, therefore stays at the front of the buffer
        /// and is parsed together with the next read.
        /// </summary>
        private async Task DoInputLoopAsync(Stream stream)
        {
            WorkBuffer inputByteBuffer = new WorkBuffer(4000);
            WorkBuffer terminalData = new WorkBuffer(100);

            try
            {
                for (;;)
                {
                    Memory<byte> availableMemory = inputByteBuffer.AvailableMemory();
                    int len = await stream.ReadAsync(availableMemory, upper.Combined.Token);
                    if (len == 0)
                        break;
                    inputByteBuffer.AvailableCommit(len);

                    int parsedLen = await ParseDataAsync(inputByteBuffer.Memory, terminalData);
                    inputByteBuffer.Delete(0, parsedLen);               // remove what has been parsed

                    // Output produced while parsing, such as option replies and credentials, is
                    // flushed once per read, after the whole chunk is handled.
                    lock (outputLock)
                    {
                        if (output.Size > 0)        // don't queue empty payloads
                        {
                            outputQueue.Enqueue(output);
                            output = outputBuffers.Get();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Cancellation is turned into an error only when the hard Cancel token is set; a
                // graceful stop falls through and the method returns normally. FailException, for
                // example from a failed auto sign-in, is passed up. Any other error is logged and
                // ends the loop as if the peer had closed.
                if (e is OperationCanceledException)
                {
                    // in cancellation scenario, terminate gracefully
                    if (upper.Cancel.Token.IsCancellationRequested)
                    {
                        throw new FailException(CompletionCode.FAIL_ABORTED);
                    }
                }
                else if (e is FailException)
                {
                    throw;
                }
                else
                {
                    upper.LogMessage("Input loop exception: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Session sequence: connect, start the write loop, put the option offers in the output
        /// buffer, attach the terminal, then read until the end. The terminal gets TelnetStream
        /// only after the offers are in the output buffer, and Write appends after what is already
        /// pending, so the offers go out ahead of any keystroke.
        /// </summary>
        private async Task DoSessionAsync()
        {
            try
            {
                terminal.Init();

                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose($"Starting Telnet, verbose level: {upper.VerboseLevel}");
                }

                // Built before the host is read, so an unsupported proxy type fails with
                // FAIL_INVALID_ARG before the host check runs.
                Connection connection = Setup();

                // Connect

                string? destinationHost = upper.String(CommonProperty.HOST_NAME);
                // A missing host ends the session with FAIL_ABORTED through the catch below.
                if (destinationHost == null)
                {
                    upper.LogMessage("No host provided");
                    throw new FailException(CompletionCode.FAIL_ABORTED);
                }
                host = destinationHost;
                int destinationPort = (int)upper.Value(CommonProperty.PORT);

                NetworkFamilyHint networkFamily = (NetworkFamilyHint)(int)upper.Value(CommonProperty.INTERNET_PROTOCOL);
                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose($"Connecting to: {destinationHost}:{destinationPort} ({networkFamily})");
                }
                // A failed connect closes the connection here because the write loop, which closes
                // it in every other case, has not been started yet.
                try
                {
                    await connection.ConnectAsync(host, destinationPort, networkFamily, upper.Cancel.Token);
                }
                catch
                {
                    connection.Close();
                    throw;
                }

                // Not awaited: the write loop runs alongside the input loop and closes the
                // connection when it gets the empty stop buffer or is cancelled.
                WriteLoopAsync(connection);

                // The first call only appends the option offers to the output buffer; they go out
                // with the first flush.
                await ProcessConnectionAsync();

                // Attaches TelnetStream as the terminal's outgoing side. The resize callback
                // ignores w and h and rereads the size from terminal.Buffer, sending it at once if
                // NAWS is on and the size changed.
                terminal.SetServer(new TelnetStream(this),
                    (int w, int h) => {
                        WriteWindowSizeAndAck(false, true);
                    });         // local prevails on any initial value
                await DoInputLoopAsync(connection.Stream);

                // Half-closes once the peer has stopped sending; the empty buffer queued next then
                // stops the write loop.
                await connection.SendEofAsync(upper.Cancel.Token);

                outputQueue.Enqueue(outputBuffers.Get());
            }
            catch (System.Exception ex)
            {
                outputQueue.Enqueue(outputBuffers.Get());   // ends the write loop, which closes the connection
                // Errors, including a FailException from connecting or sign-in, are reported
                // through SendResult; the normal path does not call it.
                upper.SendResult(ex);
            }

            terminal.SetServer(null, null);     // blocks new data
            upper.Disconnected();
        }

        /// <summary>
        /// Answers a peer request for a supported option, using the state kept in Option. If the
        /// request answers one of our own pending requests, only the outcome is recorded. A fresh
        /// request is accepted (DO gets WILL, WILL gets DO) or acknowledged (DONT gets WONT, WONT
        /// gets DONT). A request that matches the current state, such as DO while already on, gets
        /// no reply, so the two sides cannot keep answering each other. Example: after WILL SGA,
        /// value is optionWillRequest; the server's DO SGA sets it to optionOn and sends nothing.
        /// </summary>
        private void DoStandardOption(byte request, byte option, Option telnetOption)
        {
            if (request == DO)
            {
                if (telnetOption.value == optionOff)
                {
                    telnetOption.value = optionOn;
                    WriteOption(option, WILL);
                    return;
                }
                if (telnetOption.value == optionWillRequest)
                {
                    telnetOption.value = optionOn;
                    return;
                }
                // A DO that answers our own WONT still leaves the option off.
                if (telnetOption.value == optionWontRequest)
                {
                    telnetOption.value = optionOff;
                    return;
                }
            }

            if (request == DONT)
            {
                if (telnetOption.value == optionOn)
                {
                    telnetOption.value = optionOff;
                    WriteOption(option, WONT);
                    return;
                }
                if (telnetOption.value == optionWillRequest)
                {
                    telnetOption.value = optionOff;
                    return;
                }
                if (telnetOption.value == optionWontRequest)
                {
                    telnetOption.value = optionOff;
                    return;
                }
            }

            // The same rules apply to the peer's side, tracked in remoteValue and driven by WILL
            // and WONT.
            if (request == WILL)
            {
                if (telnetOption.remoteValue == optionOff)
                {
                    telnetOption.remoteValue = optionOn;
                    WriteOption(option, DO);
                    return;
                }
                if (telnetOption.remoteValue == optionDoRequest)
                {
                    telnetOption.remoteValue = optionOn;
                    return;
                }
                if (telnetOption.remoteValue == optionDontRequest)
                {
                    telnetOption.remoteValue = optionOff;
                    return;
                }
            }

            if (request == WONT)
            {
                if (telnetOption.remoteValue == optionOn)
                {
                    telnetOption.remoteValue = optionOff;
                    WriteOption(option, DONT);
                    return;
                }
                if (telnetOption.remoteValue == optionDoRequest)
                {
                    telnetOption.remoteValue = optionOff;
                    return;
                }
                if (telnetOption.remoteValue == optionDontRequest)
                {
                    telnetOption.remoteValue = optionOff;
                    return;
                }
            }
        }

        /// <summary>
        /// Advances the sign-in on each call. The first call sends the option offers. Later calls
        /// come on the first terminal text, on a matched prompt and on a NEW-ENVIRON SEND; they
        /// send the user name and the password once each one's trigger has been seen, and call
        /// SignalConnected when both are done. The flags make repeated calls harmless.
        /// </summary>
        private async Task ProcessConnectionAsync()
        {
            if (isConnectedSent)
            {
                // ignores further calls
                return;
            }

            if (!isOptionsSent)
            {
                // first step: signals willingness to auto sign in
                passwordPrompt = upper.String(37);
                // An empty prompt setting is treated as no prompt.
                if (string.IsNullOrEmpty(passwordPrompt))
                {
                    passwordPrompt = null;
                }

                // In anonymous mode no user prompt is watched for and no user name counts as
                // configured.
                bool isAnonymous = (upper.Value(64) != 0);
                if (isAnonymous)
                {
                    userPrompt = null;
                }
                else
                {
                    userPrompt = upper.String(38);
                    if (string.IsNullOrEmpty(userPrompt))
                    {
                        userPrompt = null;
                    }
                }

                hasUser = !isAnonymous && !string.IsNullOrEmpty(upper.String(CommonProperty.USER));
                hasPassword = !string.IsNullOrEmpty(upper.String(CommonProperty.PASSWORD));

                if (upper.VerboseLevel > 0)
                {
                    if (isAnonymous)
                    {
                        upper.LogVerbose($"Credentials provided: anonymous, {(hasPassword ? "password" : "empty password")}({passwordPrompt ?? "no prompt"})");
                    }
                    else
                    {
                        upper.LogVerbose($"Credentials provided: {(hasUser ? "user" : "empty user")}({userPrompt ?? "no prompt"}), {(hasPassword ? "password" : "empty password")}({passwordPrompt ?? "no prompt"})");
                    }
                }

                // With nothing to fill in, the sign-in steps below are skipped entirely.
                if (!hasUser && !hasPassword && userPrompt == null && passwordPrompt == null)
                {
                    noAutoFill = true;
                    if (upper.VerboseLevel > 0)
                    {
                        upper.LogVerbose($"Skipping auto fill for username and password");
                    }
                }
                else if (isAnonymous)
                {
                    isUserNameSent = true;      // won't be sent in anonymous mode
                }

                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose($"Starting Telnet negociation");
                }
                
                // Each offer records a pending state, so the peer's reply is taken as an answer in
                // DoStandardOption or ParseRequest rather than as a new request. NEW-ENVIRON is
                // offered only when a user name is to be auto-filled and no user prompt is set.
                WriteOption(optionNegotiateAboutWindowSize, WILL);
                options[optionNegotiateAboutWindowSize].value = optionWillRequest;
                
                if (!isAnonymous && userPrompt == null && !noAutoFill)
                {
                    WriteOption(optionNewEnvironment, WILL);
                    options[optionNewEnvironment].value = optionWillRequest;
                }
                
                WriteOption(optionEcho, DO);
                options[optionEcho].remoteValue = optionDoRequest;
                
                WriteOption(optionSuppressGoAhead, WILL);
                options[optionSuppressGoAhead].value = optionWillRequest;
                
                WriteOption(optionSuppressGoAhead, DO);
                options[optionSuppressGoAhead].remoteValue = optionDoRequest;
                
                WriteOption(optionBinaryTransmission, WILL);
                options[optionBinaryTransmission].value = optionWillRequest;
                
                WriteOption(optionBinaryTransmission, DO);
                options[optionBinaryTransmission].remoteValue = optionDoRequest;

                isOptionsSent = true;
                return;
            }

            // With auto-fill off, the connection counts as complete on the first terminal text.
            if (noAutoFill)
            {
                // ignores username and password
                if (hasReceivedTerminalData)
                {
                    if (upper.VerboseLevel > 0)
                    {
                        upper.LogVerbose($"Connected after Telnet negociation");
                    }
                    SignalConnected();
                }
                return;
            }

            // The user name goes out once, either through NEW-ENVIRON or after the user prompt has
            // been seen; until one of those happens, this block waits for a later call.
            if (!isUserNameSent)
            {
                // Without NEW-ENVIRON or a user prompt there is no way to deliver a configured
                // user name, so the session fails with FAIL_PERMISSION_DENIED on the first call
                // after the offers.
                if (isNewEnvironmentAccepted == false && userPrompt == null && hasUser)
                {
                    upper.LogMessage("Unable to auto fill user name, consider setting the \"Expected user prompt\" option");
                    throw new FailException(CompletionCode.FAIL_PERMISSION_DENIED);
                }

                if (isNewEnvironmentAccepted || isUserPromptFound)
                {
                    // The interactive request is optional. At a prompt, an empty answer is sent as
                    // a lone carriage return; through NEW-ENVIRON it is passed to
                    // WriteNewEnvironment unchanged.
                    string username = await upper.InteractiveStringAsync(1, "User:", Interactive.Type.ECHO_ON | Interactive.Type.OPTIONAL, host);

                    bool isAnonymous = string.IsNullOrEmpty(username);
                    if (isAnonymous && upper.VerboseLevel > 0)
                    {
                        upper.LogVerbose($"No user name provided: performing anonymous connection");
                    }

                    if (isNewEnvironmentAccepted)
                    {
                        if (!isAnonymous && upper.VerboseLevel > 0)
                        {
                            upper.LogVerbose($"Sending user name in new environment");
                        }
                        WriteNewEnvironment(username);
                    }
                    else
                    {
                        if (isAnonymous)
                        {
                            byte[] anonymous = { (byte)'\r' };
                            Send(anonymous);
                        }
                        else
                        {
                            if (upper.VerboseLevel > 0)
                            {
                                upper.LogVerbose($"Sending user name on prompt");
                            }
                            byte[] userData = Encoding.UTF8.GetBytes(username + "\r");
                            Send(userData);
                        }

                        // Only the line break is drawn locally, moving the terminal cursor past
                        // the prompt when the server is not echoing.
                        if (isLocalEcho)
                        {
                            lock (terminal)
                            {
                                terminal.ParseData(Encoding.ASCII.GetBytes("\r\n"));
                            }
                        }
                    }
                    isUserNameSent = true;
                }
            }
            
            // With a password prompt configured, the password waits for that prompt; without one
            // it is sent on the first terminal text. isPasswordSent is set even when the
            // interactive answer was empty and nothing went out.
            if (!isPasswordSent)
            {
                if (passwordPrompt != null)
                {
                    if (isPasswordPromptFound)
                    {
                        if (upper.VerboseLevel > 0)
                        {
                            upper.LogVerbose($"Sending password on prompt");
                        }
                        await WritePasswordAsync();
                        isPasswordSent = true;
                    }
                }
                else if (hasReceivedTerminalData)
                {
                    if (upper.VerboseLevel > 0)
                    {
                        upper.LogVerbose($"Sending password");
                    }
                    await WritePasswordAsync();
                    isPasswordSent = true;
                }
            }

            // Reached on every call after the offers; SignalConnected then stops any further work
            // through the isConnectedSent guard.
            if (isPasswordSent && isUserNameSent)
            {
                SignalConnected();
            }
        }

        /// <summary>
        /// Parses one command starting with IAC at data[0] and returns how many bytes it used, or 0
        /// when the command is cut off so the caller retries after more data. Examples: IAC WILL
        /// ECHO returns 3, IAC NOP returns 2, and IAC SB returns nothing until its closing IAC SE
        /// is present.
        /// </summary>
        private async Task<int> ParseCommandAsync(Memory<byte> data)
        {
            int index = 0;
            if (index + 1 >= data.Length)
                return 0;       // not enough data

            switch (data.Span[index + 1])
            {
                case SB:
                    return await ParseSubOptionAsync(data.Slice(index));

                case DO:
                case DONT:
                case WILL:
                case WONT:
                    if (index + 2 >= data.Length)
                        return 0;       // not enough data
                    ParseRequest(data.Span[index + 1], data.Span[index + 2]);
                    return 3;

                // Every other command byte, including NOP, GA, AYT and the erase commands, is
                // consumed and ignored.
                default:
                    return 2;           // known to be 2-bytes command
            }
        }

        /// <summary>
        /// Walks the bytes, passing commands to ParseCommandAsync and collecting everything else in
        /// terminalData, then hands the collected text to the terminal. Returns the number of bytes
        /// consumed and stops early at an incomplete command. Bytes the terminal does not take stay
        /// in terminalData and are offered again on the next call.
        /// </summary>
        private async Task<int> ParseDataAsync(Memory<byte> data, WorkBuffer terminalData)
        {
            bool newTerminalData = false;

            int loc = 0;
            while (loc < data.Length)
            {
                if (data.Span[loc] == IAC)
                {
                    if (loc + 1 >= data.Length)
                        break;      // not enough data

                    // IAC IAC stands for a 255 data byte; a single 255 is added to the terminal
                    // text.
                    if (data.Span[loc + 1] == IAC)
                    {
                        terminalData.AppendByte(IAC);
                        loc += 2;
                    }
                    else
                    {
                        int processed = await ParseCommandAsync(data.Slice(loc));
                        if (processed == 0)
                            break;      // not enough data
                        loc += processed;
                    }
                }
                else
                {
                    newTerminalData = true;
                    terminalData.AppendByte(data.Span[loc++]);

                    // The pending terminal text is decoded and checked after every byte, so a
                    // prompt is caught as soon as its last byte arrives, before the rest of the
                    // chunk is parsed.
                    if (passwordPrompt != null)
                    {
                        if (Encoding.UTF8.GetString(terminalData.Span).EndsWith(passwordPrompt))
                        {
                            // The prompt is cleared only after ProcessConnectionAsync returns,
                            // because that call needs it non-null to take the send-at-prompt
                            // branch; clearing it also prevents a second match. Local echo is
                            // suspended first, so text typed through TelnetStream after the prompt
                            // is hidden until Enter.
                            isPasswordPromptFound = true;
                            isLocalEchoSuspended = true;
                            await ProcessConnectionAsync();
                            passwordPrompt = null;
                        }
                    }

                    if (userPrompt != null)
                    {
                        if (Encoding.UTF8.GetString(terminalData.Span).EndsWith(userPrompt))
                        {
                            // userPrompt likewise stays set during the call, which keeps the
                            // user-name delivery check in ProcessConnectionAsync from failing.
                            isUserPromptFound = true;
                            await ProcessConnectionAsync();
                            userPrompt = null;
                        }
                    }
                }
            }

            // forward terminal data to the terminal
            if (newTerminalData)
            {
                // The first terminal text triggers the noAutoFill connect and a password that has
                // no prompt.
                if (hasReceivedTerminalData == false)
                {
                    hasReceivedTerminalData = true;

                    // after the first piece of terminal data
                    await ProcessConnectionAsync();
                }

                int processed;
                // Locks on the terminal object, the same lock used by TelnetStream.Write and by
                // the credential line-break echoes.
                lock (terminal)
                {
                    processed = terminal.ParseData(terminalData.Span);
                }
                if (processed > 0)
                {
                    // remove forwarded data from the buffer
                    terminalData.Delete(0, processed);
                }
            }

            // Returns the amout of data which was processed.
            return loc;
        }

        /// <summary>
        /// Handles the payload after the option byte. A SEND while a user name is still due,
        /// auto-fill is on and no user prompt is set turns on NEW-ENVIRON delivery, and
        /// ProcessConnectionAsync then sends the user name. In any other state the reply is an
        /// empty IS list. Other subcommands are only logged.
        /// </summary>
        private async Task ParseNewEnvironmentAsync(Memory<byte> input)
        {
            int index = 0;
            if (input.Span[index] == optionNewEnvironmentSend)
            {
                if (!isConnectedSent && !isUserNameSent && !noAutoFill && userPrompt == null)
                {
                    isNewEnvironmentAccepted = true;
                    await ProcessConnectionAsync();
                }
                else
                {
                    WriteNewEnvironment(null);
                }
            }
            else
            {
                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose($"Subcommand is {input.Span[index]}");
                }
            }
        }

        /// <summary>
        /// Handles a received DO, DONT, WILL or WONT by logging it and applying per-option rules.
        /// Options not listed, Authenticate among them, are refused: DO gets WONT and WILL gets
        /// DONT, while DONT and WONT need no answer.
        /// </summary>
        private void ParseRequest(byte request, byte option)
        {
            StandardOptionVerbose(true, request, option);

            Option telnetOption = options[option];

            switch (option)
            {
                // A DO that answers our offer gets only the size; an unprompted DO also gets WILL
                // first. Any other request turns window-size reporting off.
                case optionNegotiateAboutWindowSize:
                    if (request == DO)
                    {
                        if (telnetOption.value == optionWillRequest)
                        {
                            telnetOption.value = optionOn;
                            WriteWindowSizeAndAck(false, false);
                        }
                        else
                        {
                            telnetOption.value = optionOn;
                            WriteWindowSizeAndAck(true, false);
                        }
                    }
                    else
                    {
                        telnetOption.value = optionOff;
                    }
                    return;

                // Echo is a peer-side option: once the server agrees to echo (remoteValue on),
                // local echo stops, and when it refuses or withdraws, local echo resumes.
                case optionEcho:
                    DoStandardOption(request, option, telnetOption);
                    if (telnetOption.remoteValue == optionOff)
                    {
                        isLocalEcho = true;
                        return;
                    }
                    if (telnetOption.remoteValue == optionOn)
                    {
                        isLocalEcho = false;
                        return;
                    }
                    break;

                // A DO counts as acceptance only when no user prompt is set; with a prompt, the
                // name is typed at the prompt instead.
                case optionNewEnvironment:
                    if (request == DO && userPrompt == null)
                    {
                        isNewEnvironmentAccepted = true;
                    }
                    DoStandardOption(request, option, telnetOption);
                    return;

                case optionTerminalType:
                case optionTerminalSpeed:
                case optionBinaryTransmission:
                case optionSuppressGoAhead:
                    DoStandardOption(request, option, telnetOption);
                    return;

                default:
                    if (request == DO)
                    {
                        WriteOption(option, WONT);
                    }
                    else if (request == WILL)
                    {
                        WriteOption(option, DONT);
                    }
                    break;
            }
        }

        /// <summary>
        /// input starts at IAC SB, and input[2] is the option code. The search for IAC SE starts at
        /// index 2, so 0 can only mean not found, and the caller then waits for more data. Example:
        /// IAC SB 24 1 IAC SE finds the pair at 4, passes the one-byte payload [1] and returns 6.
        /// </summary>
        private async Task<int> ParseSubOptionAsync(Memory<byte> input)
        {
            const int optionCode = 2;

            int subOptionLoc = 0;
            for (int i = 2; i + 1 < input.Length; i++) 
            {
                if (input.Span[i] == IAC && input.Span[i + 1] == SE)
                {
                    subOptionLoc = i;
                    break;
                }
            }

            if (subOptionLoc == 0)
            {
                return 0;       // not enough data
            }

            Memory<byte> subOption = input.Slice(0, subOptionLoc).Slice(optionCode + 1);

            switch (input.Span[optionCode])
            {
                case optionTerminalType:
                    if (upper.VerboseLevel > 0)
                    {
                        upper.LogVerbose($"Received terminal type suboption");
                    }
                    ParseTerminalType(subOption.Span);
                    break;

                case optionNewEnvironment:
                    if (upper.VerboseLevel > 0)
                    {
                        upper.LogVerbose($"Received new environment suboption");
                    }
                    await ParseNewEnvironmentAsync(subOption);
                    break;

                case optionTerminalSpeed:
                    if (upper.VerboseLevel > 0)
                    {
                        upper.LogVerbose($"Received terminal speed suboption");
                    }
                    ParseTerminalSpeed(subOption.Span);
                    break;

                default:
                    // ignores the bytes
                    break;
            }
            return subOptionLoc + 2;
        }

        /// <summary>
        /// Replies to a SEND with a fixed speed string in an IS suboption; other subcommands get no
        /// reply.
        /// </summary>
        private void ParseTerminalSpeed(Span<byte> input)
        {
            if (input[0] == optionTerminalTypeSend)
            {
                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose($"Sending terminal speed (38400,38400)");
                }
                WorkBuffer data = new WorkBuffer(100);
                data.AppendByte(IAC);
                data.AppendByte(SB);
                data.AppendByte(optionTerminalSpeed);
                data.AppendByte(optionTerminalSpeedIs);
                data.AppendUtf8("38400,38400");
                data.AppendByte(IAC);
                data.AppendByte(SE);

                Send(data.Span);
            }
        }

        /// <summary>
        /// A SEND is answered by WriteTerminalType; anything else is ignored.
        /// </summary>
        private void ParseTerminalType(Span<byte> input)
        {
            if (input[0] == optionTerminalTypeSend)
            {
                WriteTerminalType();
            }
        }

        /// <summary>
        /// Appends to the pending output under outputLock; nothing is written until a later flush
        /// queues the buffer.
        /// </summary>
        private void Send(Span<byte> buffer)
        {
            lock (outputLock)
            {
                output.Append(buffer);
            }
        }

        /// <summary>
        /// Builds the connection chain: either a direct TCP connection, or a proxy connection
        /// wrapping a fresh TCP connection. An outer gateway wrapper is added when the
        /// pre-connection property is non-empty. The outermost object is what DoSessionAsync
        /// connects, reads from and closes.
        /// </summary>
        private Connection Setup()
        {
            Connection connection;
            ProxyType proxyType = DaldevelProtocolsHelper.GetProxyType(upper);
            if (proxyType == ProxyType.PROXY_TYPE_NONE)
            {
                connection = new TcpConnection()
                {
                    KeepAlive = (upper.Value(25) != 0),
                };
            }
            else
            {
                if (upper.VerboseLevel > 0)
                {
                    upper.LogVerbose($"Using proxy type: {proxyType}");
                }
                connection = SetupProxy(proxyType);
            }

            string? gatewayEndpoint = upper.String(CommonProperty.PRE_CONNECTION_BLOB);
            if (!string.IsNullOrEmpty(gatewayEndpoint))
            {
                connection = new DaldevelGateway(connection, upper);
            }

            return connection;
        }

        /// <summary>
        /// Maps the proxy type to its connection class; the boolean for SOCKS4 selects the 4A
        /// variant. Unknown types fail with FAIL_INVALID_ARG.
        /// </summary>
        private Connection SetupProxy(ProxyType proxyType)
        {
            switch (proxyType)
            {
                case ProxyType.PROXY_TYPE_SOCKS4:
                    return new ProxySocks4(new TcpConnection(), upper, false);

                case ProxyType.PROXY_TYPE_SOCKS4A:
                    return new ProxySocks4(new TcpConnection(), upper, true);

                case ProxyType.PROXY_TYPE_SOCKS5:
                    return new ProxySocks5(new TcpConnection(), upper);

                case ProxyType.PROXY_TYPE_HTTP:
                    return new ProxyHttp(new TcpConnection(), upper);

                case ProxyType.PROXY_TYPE_SSH:
                    return new ProxySsh(new TcpConnection(), upper, -1);

                case ProxyType.PROXY_TYPE_TELNET:
                    return new ProxyTelnet(new TcpConnection(), upper);

                default:
                    throw new FailException(CompletionCode.FAIL_INVALID_ARG);
            }
        }

        /// <summary>
        /// Sets isConnectedSent before notifying upper, so later ProcessConnectionAsync calls and
        /// NEW-ENVIRON SEND handling treat the sign-in as finished.
        /// </summary>
        private void SignalConnected()
        {
            if (upper.VerboseLevel > 0)
            {
                upper.LogVerbose($"Connection process complete");
            }

            isConnectedSent = true;
            upper.Connected();
        }

        /// <summary>
        /// Logs one negotiation step when verbose; isServer true marks a received request. Unknown
        /// options appear by number, for example "Server do option(5)".
        /// </summary>
        private void StandardOptionVerbose(bool isServer, byte request, byte option)
        {
            if (upper.VerboseLevel == 0)
            {
                return;
            }

            string  from = isServer ? "Server" : "Client";

            string  action = request switch
            {
                DO => "do",
                DONT => "don't",
                WILL => "will",
                WONT => "wont",
                _ => "---"
            };

            string? optionID = option switch
            {
                optionBinaryTransmission => "Binary Transmission",
                optionEcho => "Echo",
                optionSuppressGoAhead => "Suppress Go Ahead",
                optionTerminalType => "Terminal Type",
                optionTerminalSpeed => "Terminal Speed",
                optionAuthenticate => "Authenticate",
                optionNewEnvironment => "New Environment",
                optionNegotiateAboutWindowSize => "Negotiate Window Size",
                _ => null
            };

            if (optionID == null)
            {
                upper.LogVerbose($"{from} {action} option({option})");
            }
            else
            {
                upper.LogVerbose($"{from} {action} {optionID}");
            }
        }

        /// <summary>
        /// Writes queued buffers in order and returns each one to the pool after its write; a
        /// zero-size buffer ends the loop. The finally closes the connection on every exit,
        /// including cancellation and write errors.
        /// </summary>
        private async Task WriteLoopAsync(Connection connection)
        {
            try
            {
                for (;;)
                {
                    WorkBuffer buffer = await outputQueue.DequeueAsync(upper.Cancel.Token);
                    if (buffer.Size == 0)
                        break;

                    await connection.Stream.WriteAsync(buffer.Memory, upper.Cancel.Token);
                    outputBuffers.Return(buffer);
                }
            }
            finally
            {
                connection.Close();
            }
        }

        /// <summary>
        /// Builds IAC SB NEW-ENVIRON IS, optionally followed by VAR "USER" VALUE and the name, then
        /// IAC SE. With null the list is empty, which answers a SEND without giving any variable.
        /// </summary>
        private void WriteNewEnvironment(string? userString)
        {
            WorkBuffer data = new WorkBuffer(100);
            data.AppendByte(IAC);
            data.AppendByte(SB);
            data.AppendByte(optionNewEnvironment);
            data.AppendByte(optionNewEnvironmentIs);
            if (userString != null)
            {
                data.AppendByte(optionNewEnvironmentVar);
                data.AppendUtf8("USER");
                data.AppendByte(optionNewEnvironmentValue);
                data.AppendUtf8(userString);
            }
            data.AppendByte(IAC);
            data.AppendByte(SE);

            if (upper.VerboseLevel > 0)
            {
                upper.LogVerbose($"Sending new environment");
            }

            Send(data.Span);
        }

        /// <summary>
        /// Appends a three-byte negotiation command; for example, WriteOption(optionEcho, DO)
        /// appends 255 253 1.
        /// </summary>
        private void WriteOption(byte option, byte request)
        {
            StandardOptionVerbose(false, request, option);
            Span<byte> data = [IAC, request, option];
            Send(data);
        }

        /// <summary>
        /// Asks for the password through upper; an empty or missing answer sends nothing. The
        /// password goes out followed by a carriage return. With local echo on, only a line break
        /// is drawn, so the password itself is not shown.
        /// </summary>
        private async Task WritePasswordAsync()
        {
            string? password = await upper.InteractiveStringAsync(3, "Password:", Interactive.Type.OPTIONAL, host);
            if (string.IsNullOrEmpty(password))
            {
                return;
            }

            WorkBuffer data = new WorkBuffer(100);
            data.AppendUtf8(password + "\r");
            Send(data.Span);

            if (isLocalEcho)
            {
                lock (terminal)
                {
                    terminal.ParseData(Encoding.ASCII.GetBytes("\r\n"));
                }
            }
        }

        /// <summary>
        /// Answers a terminal-type SEND with IAC SB TTYPE IS, the name, then IAC SE; only a null
        /// setting falls back to xterm-256color.
        /// </summary>
        private void WriteTerminalType()
        {
            byte[] header = { IAC, SB, optionTerminalType, optionTerminalTypeIs };
            byte[] terminator = { IAC, SE };

            WorkBuffer data = new WorkBuffer(100);
            data.Append(header);
            string? termType = upper.String(39);
            if (termType == null)
            {
                termType = "xterm-256color";
            }
            data.AppendUtf8(termType);
            data.Append(terminator);
            if (upper.VerboseLevel > 0)
            {
                upper.LogVerbose($"Sending terminal type: {termType}");
            }
            Send(data.Span);
        }

        /// <summary>
        /// Sends the terminal size as a NAWS suboption when the option is on and the size differs
        /// from the last one sent. Width and height go as 16-bit big-endian values; for example,
        /// 132 by 43 gives 0 132 0 43. isWriteAck prefixes IAC WILL NAWS, and the 12-byte array
        /// fits that 3-byte prefix plus the 9-byte suboption.
        /// </summary>
        private void WriteWindowSizeAndAck(bool isWriteAck, bool isWriteNow)
        {
            if (options[optionNegotiateAboutWindowSize].value != optionOn)
            {
                return;
            }
            if (terminal.Buffer.CellCount.W == columnCount && terminal.Buffer.CellCount.H == rowCount)
            {
                return;
            }
            columnCount = terminal.Buffer.CellCount.W;
            rowCount = terminal.Buffer.CellCount.H;

            byte[] data = new byte[12];
            int i = 0;
            if (isWriteAck)
            {
                data[i++] = IAC;
                data[i++] = WILL;
                data[i++] = optionNegotiateAboutWindowSize;
            }
            data[i++] = IAC;
            data[i++] = SB;
            data[i++] = optionNegotiateAboutWindowSize;
            data[i++] = (byte)(columnCount >> 8);
            data[i++] = (byte)columnCount;
            data[i++] = (byte)(rowCount >> 8);
            data[i++] = (byte)rowCount;
            data[i++] = IAC;
            data[i++] = SE;

            if (upper.VerboseLevel > 0)
            {
                upper.LogVerbose($"Client sends Window Size: width = {columnCount} height = {rowCount}");
            }

            Send(data.AsSpan(0, i));
            // The resize callback runs outside the input loop, which flushes only after its next
            // read, so the buffer is queued here straight away.
            if (isWriteNow)
            {
                lock (outputLock)
                {
                    outputQueue.Enqueue(output);
                    output = outputBuffers.Get();
                }
            }
        }

        /// <summary>
        /// Write-only stream handed to the terminal for outgoing keystrokes. Each Write is echoed
        /// locally when needed, IAC-escaped and queued at once; reading and seeking throw
        /// NotSupportedException.
        /// </summary>
        class TelnetStream : Stream
        {
            readonly Telnet telnet;

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

            readonly WorkBuffer data = new WorkBuffer(100);

            public TelnetStream(Telnet telnet)
            {
                this.telnet = telnet;
            }

            public override void Flush() { }

            /// <summary>
            /// Copies data, turning each carriage return not followed by a line feed into CR LF for
            /// the local echo. Example: a b CR c becomes a b CR LF c, while an existing CR LF is
            /// left unchanged.
            /// </summary>
            private static WorkBuffer MakeCrLf(Span<byte> data)
            {
                WorkBuffer newData = new WorkBuffer(100);

                int start = 0;
                for (int i = 0; i < data.Length; ++i)
                {
                    if (data[i] == '\r')
                    {
                        if (i + 1 >= data.Length || data[i + 1] != '\n')
                        {
                            newData.Append(data.Slice(start, i - start));
                            newData.Append(Encoding.ASCII.GetBytes("\r\n"));
                            start = i + 1;
                        }
                    }
                }
                if (start < data.Length)
                {
                    newData.Append(data[start..]);
                }
                return newData;
            }

            /// <summary>
            /// Doubles every 255 byte so it is sent as data. Each IAC is copied as the end of one
            /// slice and again as the start of the next. For 1 255 2: the first slice is 1 255,
            /// start moves back to the 255, and the tail 255 2 is appended, giving 1 255 255 2.
            /// </summary>
            private static WorkBuffer MakeIacEscape(Span<byte> data)
            {
                WorkBuffer newData = new WorkBuffer(100);

                int start = 0;
                for (int i = 0; i < data.Length; ++i)
                {
                    if (data[i] == IAC)
                    {
                        newData.Append(data.Slice(start, i + 1 - start));
                        start = i;
                    }
                }
                if (start < data.Length)
                {
                    newData.Append(data[start..]);
                }
                return newData;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Only the local echo is adjusted to CR LF; the bytes sent to the server are the
            /// caller's own, with IAC doubled.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                if (telnet.isLocalEcho)
                {
                    WorkBuffer workBuffer = MakeCrLf(buffer.AsSpan(offset, count));
                    Span<byte> data = workBuffer.Span;

                    // After a password prompt nothing is echoed until a carriage return; from that
                    // byte on, the echo resumes and the flag is cleared.
                    if (telnet.isLocalEchoSuspended)
                    {
                        for (int i = 0; i < data.Length; ++i)
                        {
                            if (data[i] == '\r')
                            {
                                telnet.isLocalEchoSuspended = false;
                                lock (telnet.terminal)
                                {
                                    telnet.terminal.ParseData(data[i..]);
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        lock (telnet.terminal)
                        {
                            telnet.terminal.ParseData(data);
                        }
                    }
                }

                // Appended to the shared output and queued straight away, together with anything
                // already pending, so keystrokes do not wait for the input loop's next read.
                WorkBuffer newData = MakeIacEscape(buffer.AsSpan(offset, count));
                lock (telnet.outputLock)
                {
                    telnet.output.Append(newData.Span);
                    telnet.outputQueue.Enqueue(telnet.output);
                    telnet.output = telnet.outputBuffers.Get();
                }
            }
        }
    }
}
