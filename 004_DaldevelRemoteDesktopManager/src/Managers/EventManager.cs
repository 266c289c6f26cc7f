/*
 * Runs the user-defined scripts, messages, macros, clipboard copies, Wake-on-LAN and port knocks
 * that a connection attaches to its before/after connect and disconnect stages. Each public
 * Execute* entry point first checks `CannotExecuteCommands`, which honours the global option, the
 * policy and the data source's risky-events setting, and then hands the stage's event info to the
 * shared `Execute` dispatcher. Risky events (command lines and PowerShell) can require a
 * confirmation, whose approval is remembered as a hash of the serialized events per connection ID
 * in the extension options. After-connect typing macros are deferred through a one-shot timer that
 * carries its connection to a static Elapsed handler.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Resources;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Timers;
using Daldevel.RemoteDesktopManager.Core;
using Daldevel.VPNUtil;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class EventManager
    {
        /// <summary>
        /// Resolves the effective risky-events policy: Unspecified becomes Allow, Inherited defers
        /// to the root connection's own setting, and any other value on the data source is returned
        /// as is.
        /// </summary>
        public static RiskyEvents RiskyEvents(ConnectionEngine engine)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (engine.DataSourceSettings.RiskyEvents == RemoteDesktopManager.RiskyEvents.Unspecified)
            {
                return RemoteDesktopManager.RiskyEvents.Allow;
            }

            if (engine.DataSourceSettings.RiskyEvents == RemoteDesktopManager.RiskyEvents.Inherited)
            {
                return engine.RootConnection.RiskyEvents;
            }

            return engine.DataSourceSettings.RiskyEvents;
        }

        /// <summary>
        /// Prompts only under the Prompt policy, and skips the prompt when the current events hash
        /// equals the stored hash for this connection. Yes stores the new hash, so unchanged events
        /// are not prompted again. Cancel aborts the connection by throwing. Any other answer
        /// continues without remembering.
        /// </summary>
        public static void CheckEventSecurityWarning(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (RiskyEvents(engine) == RemoteDesktopManager.RiskyEvents.Prompt)
            {
                // A copy is taken so it can be edited and then written back as a new array.
                List<EventHash> eventHashes = OptionManager.OptionExtension.EventHash.ToList();
                // The hash covers the whole serialized events object, so any change to any event
                // of the connection invalidates an earlier approval.
                string eventsHash = UnsafeEncryptionManager.CreateHash(SerializationManager.SaveObjectToString(connection.Events));

                foreach (EventHash eventHash in eventHashes)
                {
                    // At most one entry per connection is expected. The first match either ends
                    // the method (hash unchanged) or is dropped (hash changed).
                    if (eventHash.ConnectionGuid == connection.ID)
                    {
                        if (eventsHash != eventHash.Hash)
                        {
                            // The stale entry is removed and saved at once, so a later Cancel or
                            // No still leaves no outdated approval behind.
                            eventHashes.Remove(eventHash);
                            OptionManager.OptionExtension.EventHash = eventHashes.ToArray();
                            // The list was just modified, so the loop must stop here; continuing
                            // the foreach over the changed list would throw.
                            break;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                System.Windows.Forms.DialogResult result = UIService.ShowYesNoCancelMessage(ImageResources.GetSectionImage("Warning"), MsgResources.EntryContainsCommandLineScriptEventDoYouWantToContinue, UIResources.lblContinueAndRemember, UIResources.lblContinue, UIResources.lblCancel, valideWindow: null);

                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    // Remembers the approval for exactly this serialized event set of this
                    // connection.
                    EventHash eventHash = new EventHash();

                    eventHash.ConnectionGuid = connection.ID;
                    eventHash.Hash = eventsHash;
                    eventHashes.Add(eventHash);
                    OptionManager.OptionExtension.EventHash = eventHashes.ToArray();
                }
                else if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    throw new UserCancelConnectionException();
                }
            }
        }

        /// <summary>
        /// Checks the four event slots. Only the event type of each slot matters, as decided by
        /// IsRiskyEvent.
        /// </summary>
        public static bool ContainsRiskyEvent(Connection connection)
        {
            if (IsRiskyEvent(connection.Events.AfterConnectionEvent))
            {
                return true;
            }

            if (IsRiskyEvent(connection.Events.AfterDisconnectionEvent))
            {
                return true;
            }

            if (IsRiskyEvent(connection.Events.BeforeConnectionEvent))
            {
                return true;
            }

            if (IsRiskyEvent(connection.Events.BeforeDisconnectionEvent))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when events are globally ignored, and false only for a null connection. The
        /// typing macro, if enabled, is scheduled after the event runs and is not waited for.
        /// </summary>
        public static bool ExecuteOnAfterConnect(ConnectionEngine engine, Connection connection)
        {

            if (CannotExecuteCommands(engine))
            {
                // Ignored events count as success, so callers continue the connection.
                LogIgnoredSessionsEvents();
                return true;
            }

            if (connection == null)
            {
                return false;
            }

            ConnectionEventInfo info = connection.Events.GetAfterConnectEvent();
            // The event result is not used; the method returns true whether or not the event
            // itself succeeded.
            Execute(engine, info, connection);

            if (!connection.Events.AfterConnectionTypingMacroEnabled)
            {
                return true;
            }
            else
            {
                ExecuteTypingMacro(engine, connection);
            }

            return true;
        }

        /// <summary>
        /// The auto check-in happens before the disconnect event runs. Trailing port knocks are
        /// sent afterwards and do not affect the returned event result.
        /// </summary>
        public static bool ExecuteOnAfterDisconnect(ConnectionEngine engine, Connection connection, ConnectionWatcher connectionWatcher)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (CannotExecuteCommands(engine))
            {
                LogIgnoredSessionsEvents();
                return true;
            }

            if (connection == null)
            {
                return false;
            }

            ConnectionEventInfo info = connection.Events.GetAfterDisconnectEvent();
            // The connection is looked up again by ID in the data source engine rather than using
            // the passed instance.
            ActionService.CheckInAutomatically(engine, EngineCurrencyManager.DataSourceEngine.FindConnection(connection.ID), connectionWatcher);

            bool executed = Execute(engine, info, connection);

            if (!connection.Events.AfterDisconnectionPortKnocks.IsNullOrEmpty())
            {
                // Knocks are sent in ascending SortPriority order, each as a port and socket
                // protocol pair, for example priorities 2, 1 give the priority-1 port first.
                PortKnockManager.Knock(new PortKnockManager.KnockInfo(connection.Host, connection.Events.AfterDisconnectionPortKnocks.OrderBy(x => x.SortPriority).Select(x => (x.Port, x.ToSocketProtocolType())).ToArray()));
            }

            return executed;
        }

        /// <summary>
        /// Order matters: the event runs first, then the optional power-on with reachability check,
        /// then port knocks. A Wake-on-LAN or port scan failure returns false even when the event
        /// succeeded.
        /// </summary>
        public static bool ExecuteOnBeforeConnect(ConnectionEngine engine, Connection connection, OpenSessionComment prompt)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (CannotExecuteCommands(engine))
            {
                LogIgnoredSessionsEvents();
                return true;
            }

            if (connection == null)
            {
                return false;
            }

            ConnectionEventInfo info = connection.Events.GetBeforeConnectEvent();
            bool executed = Execute(engine, info, connection, prompt);
            int port;

            switch (connection.Events.BeforeConnectionPowerOnMode)
            {
                case BeforeConnectionPowerOnMode.None:
                    break;
                case BeforeConnectionPowerOnMode.WakeOnLan:

                    // The wake-up failing stops the connection before any port scan.
                    if (!PingManager.WakeUp(connection))
                    {
                        UIService.ShowErrorMessage(MsgResources.WakeOnLANFailedPleaseVerifyYourSettings);
                        return false;
                    }

                    // A HostPort of 0 or negative means no explicit port, so the connection type's
                    // default port is scanned instead.
                    if (connection.HostPort < 1)
                    {
                        port = ConnectionTypeManager.GetDefaultPort(engine, connection);
                    }
                    else
                    {
                        port = connection.HostPort;
                    }

                    // Set from inside the wait-progress callback and read after it returns, so the
                    // callback is expected to have finished by then.
                    bool portScanResult = false;

                    UIService.ShowWaitProgress(string.Format(MsgResources.TryingToReachHostOnPortX, port), () =>
                    {
                        int portScanLoopCount = 0;
                        // The first scan is not a retry, so a retry count of 2 allows up to 3
                        // scans, stopping at the first success.
                        while (!portScanResult && portScanLoopCount <= connection.Events.BeforeConnectionWOLRetryCount)
                        {
                            portScanLoopCount++;
                            portScanResult = PingManager.ExecutePortScan(connection.Host, port, connection.Events.BeforeConnectionWOLPortScanTimeout);
                        }
                    });

                    if (!portScanResult)
                    {
                        UIService.ShowErrorMessage(MsgResources.TheHostIsUnreachableOnPortX.F(port));
                        return false;
                    }

                    break;
            }

            if (!connection.Events.BeforeConnectionPortKnocks.IsNullOrEmpty())
            {
                int delay;
                // An interval of 1 selects the separate millisecond setting; any other value is
                // taken as seconds, for example 3 gives a 3000 ms delay.
                if (connection.Events.BeforeConnectionPortKnockInterval != 1)
                {
                    delay = (connection.Events.BeforeConnectionPortKnockInterval * 1000);
                }
                else
                {
                    delay = connection.Events.BeforeConnectionPortKnockIntervalMilliseconds;
                }

                var knockInfo = new PortKnockInfo
                {
                    Host = connection.Host,
                    Knocks = connection.Events.BeforeConnectionPortKnocks,
                    VerboseLevel = connection.Events.BeforeConnectionPortKnockVerboseLevel,
                    Interval = delay,
                    Protocol = connection.Events.BeforeConnectionPortKnockProtocol
                };

                PortKnockManager.Knock(knockInfo);
            }

            return executed;
        }

        /// <summary>
        /// Unlike the other entry points, a null connection is rejected before the engine check and
        /// before the ignore check.
        /// </summary>
        public static bool ExecuteOnBeforeDisconnect(ConnectionEngine engine, Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (CannotExecuteCommands(engine))
            {
                LogIgnoredSessionsEvents();
                return true;
            }

            ConnectionEventInfo info = connection.Events.GetBeforeDisconnectEvent();

            return Execute(engine, info, connection);
        }

        /// <summary>
        /// When the prompt is marked late, this stage returns true without prompting.
        /// </summary>
        public static bool ExecuteOnConnectionInit(ConnectionEngine engine, Connection connection)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (CannotExecuteCommands(engine))
            {
                LogIgnoredSessionsEvents();
                return true;
            }

            if (connection == null)
            {
                return false;
            }

            if (!connection.Events.BeforeConnectionPromptMessageLate)
            {
                return PromptBeforeConnectionMessage(engine, connection);
            }

            return true;
        }

        /// <summary>
        /// Returns false only when there is no event info or a macro is refused for lack of rights.
        /// Every other case, including an unknown type or a missing macro target, returns true.
        /// </summary>
        private static bool Execute(ConnectionEngine engine, ConnectionEventInfo info, Connection connection, OpenSessionComment prompt = null)
        {
            if (info == null)
            {
                return false;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            switch (info.EventType)
            {
                case ConnectionEventType.None:
                    return true;
                case ConnectionEventType.EmbeddedPowershellScript:

                    // Newlines become statement separators, so a multi-line script fits in a
                    // single command argument.
                    string script = info.EmbeddedPowerShellScript.Replace("\n", ";");

                    // Scripts that reference the $RDM or $connection variables are run through
                    // PowerShellManager with the connection and prompt. Any other script goes to
                    // an external pwsh process.
                    if (script.Contains("$RDM") || script.Contains("$connection", StringComparison.OrdinalIgnoreCase))
                    {
                        PowerShellManager.RunScript(engine, connection, prompt, script);
                    }
                    else
                    {
                        // Each single quote is written as '\'' (close quote, escaped quote,
                        // reopen) so the script stays one single-quoted argument to pwsh -c.
                        BusinessHelper.RunCommandLine(engine, "pwsh -c '" + script.Replace("'", "'\\''") + "'", info.UseDefaultWorkingDirectory, null, info.WaitForExit, info.Timeout, info.RunAsAdmin, true, info.Pause, info.WaitBeforeStart);
                    }

                    return true;
                case ConnectionEventType.CommandLine:

                    BusinessHelper.RunCommandLine(engine, info.CommandLine, info.UseDefaultWorkingDirectory, null, info.WaitForExit, info.Timeout, info.RunAsAdmin, true, info.Pause, info.WaitBeforeStart);
                    return true;
                case ConnectionEventType.PowershellScriptFile:

                    BusinessHelper.RunCommandLine(engine, info.ScriptFileName, info.UseDefaultWorkingDirectory, null, info.WaitForExit, info.Timeout, info.RunAsAdmin, true, info.Pause, info.WaitBeforeStart);
                    return true;
                case ConnectionEventType.Message:
                    if (!info.PromptMessage.IsNullOrEmpty())
                    {
                        UIService.ShowMessage(info.PromptMessage);
                    }

                    return true;
                case ConnectionEventType.Macro:

                    Connection connectionToExec = engine.FindConnection(info.MacroScriptConnectionID);

                    if (connectionToExec == null)
                    {
                        // A missing target macro connection is skipped silently and still counts
                        // as success.
                        return true;
                    }

                    // Execution is refused only when the role lacks the Execute right and
                    // temporary access is also not valid.
                    if (!engine.Role.CanExecute(connectionToExec) && TemporaryAccessManager.ValidateTemporaryAccess(engine, connectionToExec, SecurityRoleRight.Execute, false, true, false) != TemporaryAccessResult.IsValid)
                    {
                        UIService.ShowErrorMessage(MsgResources.UnableToExecuteMacroXYouDoNotHaveTheRequiredRights.F(connectionToExec.GetNameFormatted(engine)));
                        return false;
                    }

                    ActionService.ExecuteMacroScriptTool(engine, connection, connectionToExec, ExecuteMacroScriptMode.ExecuteAll, false, false);
                    return true;
                case ConnectionEventType.CopyToClipboard:

                    // Variables in the configured text are expanded before the result is copied.
                    ClipboardManager.Copy(engine, VariableManager.ExpandVariables(engine, info.CopyToClipboard), false, false, ClipboardCopyMethod.InternalTimer, false);
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Runs once per scheduled typing macro. The timer is stopped first so a repeating Timer
        /// does not fire again.
        /// </summary>
        private static void ExecuteTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Timer timer = sender as Timer;
            timer.Stop();

            if (!(timer is MacroExecutionTimer executeTimer))
            {
                return;
            }

            // Embedded mode types the macro text stored on the connection. TypeMacroFromRef runs
            // the macro of another connection found by its ID.
            switch (executeTimer.Connection.Events.AfterConnectionMode)
            {
                case AfterConnectionMacroMode.Embedded:
                    if (!OptionManager.Options.DisableExecuteTypingMacroBalloon)
                    {
                        string msg = Daldevel.RemoteDesktopManager.Properties.MsgResources.ExecutingMacroForX.F(executeTimer.Connection.GetNameFormatted(EngineCurrencyManager.CurrentEngine));
                        TrayNotifierManager.ShowStatusToolTip(ApplicationService.ApplicationName, msg, ImageResources.RibbonExecuteMacroLarge);
                    }

                    // Password variables may be typed only when the connection allows them and the
                    // data source context allows sending passwords by keystrokes.
                    SendKeyManager.Send(EngineCurrencyManager.CurrentEngine, executeTimer.Connection.Events.AfterConnectionTypingMacro, executeTimer.Connection.Events.AfterConnectionTypingMacroDelayValue, executeTimer.Connection.Events.AfterConnectionTypingMacroCommandDelayValue, executeTimer.Connection, executeTimer.Connection.AllowPasswordVariable && ConnectionManager.DataSource.Context.AllowSendKeyPassword);
                    break;
                case AfterConnectionMacroMode.TypeMacroFromRef:
                    ActionService.ExecuteTypingMacro(EngineCurrencyManager.CurrentEngine, EngineCurrencyManager.DataSourceEngine.FindConnection(executeTimer.Connection.Events.AfterConnectionTypingMacroID));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Lets the static Elapsed handler, which only receives the sender, recover the connection
        /// whose macro must be typed.
        /// </summary>
        private class MacroExecutionTimer : Timer
        {
            private readonly Connection connection;

            public MacroExecutionTimer(Connection connection)
            {
                this.connection = connection;
            }

            public Connection Connection => this.connection;
        }

        /// <summary>
        /// Does nothing when the selected mode has no macro text or referenced ID. Otherwise it
        /// schedules the macro instead of typing it at once.
        /// </summary>
        public static void ExecuteTypingMacro(ConnectionEngine engine, Connection connection)
        {
            if (connection.Events.AfterConnectionMode == AfterConnectionMacroMode.Embedded && string.IsNullOrEmpty(connection.Events.AfterConnectionTypingMacro))
            {
                return;
            }

            if (connection.Events.AfterConnectionMode == AfterConnectionMacroMode.TypeMacroFromRef && string.IsNullOrEmpty(connection.Events.AfterConnectionTypingMacroID))
            {
                return;
            }

            MacroExecutionTimer executeTimer = new MacroExecutionTimer(connection);
            executeTimer.Elapsed += ExecuteTimer_Elapsed;

            // The initial delay is in seconds. Non-VPN connections get an extra 500 ms, for
            // example 2 s on an RDP entry gives 2500 ms.
            double delay = connection.Events.AfterConnectionTypingMacroInitialDelay * 1000;

            if (connection.ConnectionType != ConnectionType.VPN)
            {
                delay += 500;
            }

            // A zero delay, possible only for VPN with no initial delay, falls back to 100 ms
            // because the timer needs a positive interval.
            executeTimer.Interval = delay != 0 ? delay : 100;
            executeTimer.Start();
        }

        /// <summary>
        /// An explicit MessageBox or SessionTabComment on the connection wins. Inherited or any
        /// other value falls back to the global option, and a null connection yields Inherited.
        /// </summary>
        public static EventMessagePromptMode GetBeforeConnectionEventMessagePromptMode(Connection connection)
        {
            if (connection == null)
            {
                return EventMessagePromptMode.Inherited;
            }

            switch (connection.Events.BeforeConnectionMessagePromptMode)
            {
                case EventMessagePromptMode.Inherited:
                    break;
                case EventMessagePromptMode.MessageBox:

                    return EventMessagePromptMode.MessageBox;
                case EventMessagePromptMode.SessionTabComment:

                    return EventMessagePromptMode.SessionTabComment;
                default:
                    break;
            }

            return OptionManager.Options.BeforeConnectionEventMessagePromptMode;

        }

        /// <summary>
        /// Only these three types are risky, since they run external commands or scripts; messages,
        /// macros and clipboard copies are not.
        /// </summary>
        public static bool IsRiskyEvent(ConnectionEventType eventType)
        {
            switch (eventType)
            {
                case ConnectionEventType.CommandLine:
                    return true;
                case ConnectionEventType.PowershellScriptFile:
                    return true;
                case ConnectionEventType.EmbeddedPowershellScript:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only for a null connection or a cancelled session-tab prompt. A false
        /// result here stops connection init.
        /// </summary>
        public static bool PromptBeforeConnectionMessage(ConnectionEngine engine, Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            EngineCurrencyManager.AssertNotNull(ref engine, true);

            // Sensitive properties and passwords are resolved first when the data source requires
            // it, before any prompt is shown.
            if (engine.DataSource.MustResolveSensitiveProperties)
            {
                ActionService.ResolveSensitivesAndPasswords(engine, connection);
            }

            var connectionEvents = connection.Events;

            EventMessagePromptMode promptMode = GetBeforeConnectionEventMessagePromptMode(connection);
            switch (promptMode)
            {
                // Inherited is handled like MessageBox, since the mode helper only returns
                // Inherited for a null connection, which is already rejected above.
                case EventMessagePromptMode.Inherited:
                case EventMessagePromptMode.MessageBox:

                    // A message without a pass code is just displayed. With neither there is
                    // nothing to show. Any case with a pass code needs the full prompt, whose
                    // result is returned.
                    if (!string.IsNullOrEmpty(connectionEvents.BeforeConnectionPromptMessage) && string.IsNullOrEmpty(connectionEvents.BeforeConnectionPassCode))
                    {
                        UIService.ShowMessage(connectionEvents.BeforeConnectionPromptMessage);
                        return true;
                    }
                    else if (string.IsNullOrEmpty(connectionEvents.BeforeConnectionPromptMessage) && string.IsNullOrEmpty(connectionEvents.BeforeConnectionPassCode))
                    {
                        return true;
                    }

                    return UIService.PromptBeforeConnectionMessage(engine, connectionEvents);

                case EventMessagePromptMode.SessionTabComment:

                    // The session-tab prompt is used only when the before-connection event is a
                    // Message; for other event types nothing is prompted.
                    if (connection.Events.BeforeConnectionEvent == ConnectionEventType.Message)
                    {
                        var promptResult = UIService.PromptBeforeConnectionMessageWithVariable(engine, connectionEvents, EventMessagePromptMode.SessionTabComment);
                        if (promptResult.Canceled)
                        {
                            return false;
                        }

                        // The flag marks the variable as set, so the collected value travels with
                        // the connection's events.
                        connection.Events.BeforeConnectionPromptVariable = (true, promptResult.Variable);
                    }
                    return true;
                default:
                    break;
            }
          
            return true;
        }

        /// <summary>
        /// Returns true when events must be skipped: the global option, the policy, or an Ignore
        /// setting, either direct or inherited from an existing root connection.
        /// </summary>
        private static bool CannotExecuteCommands(ConnectionEngine engine)
        {
            if (OptionManager.Options.DisableAllEvents || PolicyManager.Policy.ForceDisableAllSessionEvents)
            {
                return true;
            }

            // The global checks come first, so they apply even before the engine is checked.
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            try
            {
                var dataSourceSettings = engine.DataSourceSettings;

                if (dataSourceSettings.RiskyEvents == RemoteDesktopManager.RiskyEvents.Ignore ||
                    (dataSourceSettings.RiskyEvents == RemoteDesktopManager.RiskyEvents.Inherited &&
                     engine.HasRootConnection &&
                     engine.RootConnection.RiskyEvents == RemoteDesktopManager.RiskyEvents.Ignore))
                {
                    return true;
                }

            }
            catch
            {
                // If reading the settings throws, events are not blocked and are allowed to run.
                return false;
            }

            return false;
        }

        private static void LogIgnoredSessionsEvents()
        {
            LogManager.LogDebug("Ignored session's events");
        }
    }
}
