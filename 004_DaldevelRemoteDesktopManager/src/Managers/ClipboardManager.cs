/*
 * Puts connections and text on the macOS general pasteboard and reads connections back. For
 * connections, each one is cloned and filtered by the copy parameters. The clones are serialized
 * as one export document, which is written under both the plain string type and a custom type;
 * Paste reads only the custom type and passes it to the import code. A text copy takes either a
 * legacy path, which is a plain write, or a secure path; the caller, the user option and the
 * policy choose between them. The single-value secure path arms a countdown that Tick decrements
 * on each application tick, while a guard timer rewrites the copied text until the countdown
 * clears the pasteboard; the multi-value secure path hands its values to a paste-once pasteboard
 * instead.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ClipboardManager
    {
        private const string RDMFormat = "RDMXmlFormat";
        /// <summary>
        /// Guard that keeps rewriting the last secure copy; null when no guard runs. At most one
        /// exists, because DisableClipboard disposes the old one before creating another.
        /// </summary>
        private static ClipboardEventDisabler disabler = null;
        private static readonly ExtendedPasteboard extendedPasteboard = new ExtendedPasteboard();
        private static readonly string rdmXmlPasteboardType = "com.daldevel.rdmxmlpboardtype";
        private static readonly string stringPasteboardType = "NSStringPboardType";
        private static readonly string transientPasteboardType = "org.nspasteboard.TransientType";
        private static readonly string concealedPasteboardType = "org.nspasteboard.ConcealedType";

        /// <summary>
        /// Runs on first use of the class, so Tick is hooked to Application.Tick once; -1 means no
        /// clear is pending.
        /// </summary>
        static ClipboardManager()
        {
            CurrentClearClipboardDelay = -1;
            Application.Tick += Tick;
        }

        /// <summary>
        /// Number of application ticks left before the pasteboard is cleared; -1 means nothing is
        /// pending. Only the single-value CopySecure sets it, from DefaultClearClipboardDelay.
        /// </summary>
        public static int CurrentClearClipboardDelay { get; private set; }

        public static int DefaultClearClipboardDelay => OptionManager.Options.ClearClipboardDelay;

        /// <summary>
        /// Counts the delay down by one per tick and clears when it reaches zero. Example: a delay
        /// of 2 goes 2→1, then 1→0, and on the third tick it goes to -1 and the pasteboard is
        /// cleared. While the delay is negative, every tick disposes any guard, so a negative
        /// option value stops the guard on the next tick and leaves the text on the pasteboard.
        /// </summary>
        public static void Tick()
        {
            if (CurrentClearClipboardDelay < 0)
            {
                EnableClipboard();
                return;
            }

            if (CurrentClearClipboardDelay == 0)
            {
                // Reset to disable
                CurrentClearClipboardDelay = -1;

                // Clear disposes the guard first; otherwise its timer would write the text back
                // within half a second.
                Clear();
            }
            else
            {
                CurrentClearClipboardDelay--;
            }
        }

        /// <summary>
        /// True only when the custom connection type holds data; plain text on the pasteboard does
        /// not count.
        /// </summary>
        public static bool CanPaste
        {
            get
            {
                NSData data = null;
                UIService.Invoke(() => { data = NSPasteboard.GeneralPasteboard.GetDataForType(rdmXmlPasteboardType); });

                if (data == null)
                    return false;

                return true;
            }
        }
        
        public static void Copy(ConnectionEngine engine, Connection[] connections, Connection[] currentSelection, ConnectionCopyParameters copyParameters)
        {
            var pasteConnections = new List<Connection>();

            // Sensitive values and passwords are resolved on the originals first, so the clones
            // carry the resolved values.
            ActionService.ResolveSensitivesAndPasswords(engine, connections);

            foreach (var con in connections)
            {
                // Writing the clone to a string and reading it back gives a copy detached from the
                // source objects. A clone that does not load back as a Connection is skipped
                // rather than stopping the copy.
                var newCon = SerializationManager.LoadObjectFromString(SerializationManager.SaveObjectToString(con.Clone(!copyParameters.ChangeID, copyParameters.IncludeSubConnections)), typeof(Connection), true) as Connection;
                if (newCon != null)
                {
                    pasteConnections.Add(newCon);
                }
            }
            
            if (copyParameters.ResolveVariables)
            {
                for (int i = 0; i < pasteConnections.Count; i++)
                {
                    // Each entry is replaced by the result of applying variables, so the list
                    // holds new objects from here on.
                    pasteConnections[i] = VariableManager.ApplyVariables(engine, false, false, pasteConnections[i]);
                }
            }

            if (!copyParameters.IncludePasswordHistory)
            {
                foreach (var connection in pasteConnections)
                {
                    connection.ClearPasswordHistory();
                }
            }

            // On a hub data source, the role, view, offline and permission settings are reset, so
            // the pasted copies do not carry the source's security settings.
            if (DataSourceManager.IsHub)
            {
                foreach (var connection in pasteConnections)
                {
                    connection.Security.RoleOverride = SecurityRoleOverride.Default;
                    connection.Security.ViewOverride = SecurityRoleOverride.Default;
                    connection.Security.AllowOffline = AllowOffline.Default;
                    connection.Security.Permissions = Array.Empty<ConnectionPermission>();
                }
            }

            GroupConnectionTypeManager.TrimGroupsFromSelection(pasteConnections.ToArray(), pasteConnections.ToArray());

            var serializedModel = SerializationManager.SaveObjectToString(new RDMExport()
            {
                Version = 2,
                Connections = pasteConnections.ToArray(),
                DatabaseID = engine.DataSource.DBID
            });

            var data = NSData.FromString(serializedModel);
            OptionManager.Options.CopyOptionParameters = copyParameters;
            // The same bytes go under the string type, so other applications see the XML as text,
            // and under the custom type, which CanPaste and Paste look for. DeclareTypes resets
            // the pasteboard before the writes.
            UIService.Invoke(() =>
            {
                NSPasteboard.GeneralPasteboard.DeclareTypes(new string[] { stringPasteboardType, rdmXmlPasteboardType }, null);
                NSPasteboard.GeneralPasteboard.SetDataForType(data, stringPasteboardType);
                NSPasteboard.GeneralPasteboard.SetDataForType(data, rdmXmlPasteboardType);
            });
        }

        /// <summary>
        /// Picks the copy method. Default means the user option, and a policy of Legacy or Secure
        /// overrides both the argument and the option. Example: a caller forcing Legacy under a
        /// Secure policy still gets a secure copy.
        /// </summary>
        public static bool Copy(ConnectionEngine engine, string value, bool isSensitive = false, bool showEmptyMessage = false, ClipboardCopyMethod forceMethod = ClipboardCopyMethod.Default, bool isConcealed = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, false);
            if (forceMethod == ClipboardCopyMethod.Default)
            {
                forceMethod = OptionManager.Options.ClipboardCopy;
            }

            if (PolicyManager.Policy.ClipboardCopyMethod == PolicyType.ClipboardCopyMethodType.Legacy)
            {
                forceMethod = ClipboardCopyMethod.Legacy;
            } 
            else if (PolicyManager.Policy.ClipboardCopyMethod == PolicyType.ClipboardCopyMethodType.Secure)
            {
                forceMethod = ClipboardCopyMethod.Secure;
            }

            if (forceMethod == ClipboardCopyMethod.Legacy)
            {
                return CopyLegacy(engine, value, isSensitive, showEmptyMessage, isConcealed);

            }
            else
            {
                return CopySecure(engine, value, isSensitive, showEmptyMessage, isConcealed);
            }
        }

        /// <summary>
        /// A single property takes the single-value path, so the option and the policy choose the
        /// method; any other count goes to the multi-value secure path regardless of policy.
        /// </summary>
        public static bool Copy(ConnectionEngine engine, (string Value, bool IsSensitive)[] properties, bool showEmptyMessage = false, bool isConcealed = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);

            if (properties != null && properties.Length == 1)
            {
                var p = properties[0];
                return Copy(engine, p.Value, p.IsSensitive, showEmptyMessage, isConcealed: isConcealed);
            }

            return CopySecure(engine, properties, isConcealed: isConcealed);
        }

        public static string GetText()
        {
            string value = string.Empty;
            // The pasteboard is read on the main thread, and the value is used after
            // InvokeOnMainThread returns, which waits for the delegate.
            new NSObject().InvokeOnMainThread(delegate { value = NSPasteboard.GeneralPasteboard.GetStringForType(stringPasteboardType); });
            return value;
        }

        /// <summary>
        /// Returns null when there is no connection data, when the data does not decode as UTF-8
        /// text, or when the import fails. Otherwise it returns only the connections the import
        /// reports as added.
        /// </summary>
        public static Connection[] Paste(ConnectionEngine engine, string currentGroup, ConnectionCopyParameters copyParameters = null)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            if (!CanPaste)
                return null;

            NSData data = null;
            UIService.Invoke(() => { data = NSPasteboard.GeneralPasteboard.GetDataForType(rdmXmlPasteboardType); });

            if (data == null)
                return null;

            NSString str = NSString.FromData(data, NSStringEncoding.UTF8);
            if (str == null)
            {
                return null;
            }

            string serializedContent = str.ToString();
			ImportResult stat = ImportExportManager.ImportFromRDMString(engine, currentGroup, serializedContent);
            if (stat == null)
            {
                return null;
            }

            // With ChangeID set, the imported connections are copied back to the pasteboard with
            // the same parameters.
            if (copyParameters != null && copyParameters.ChangeID)
            {
                Copy(engine, stat.Connections, stat.Connections, copyParameters);
            }
         
            ImportExportManager.ShowImportStatus(stat);
            return stat.Added;
        }
        
        /// <summary>
        /// Declares the plain string type plus the optional transient and concealed markers, then
        /// writes the text under each declared type. The return value reflects only the plain
        /// string write.
        /// </summary>
        public static bool SetText(string text, bool transientType = false, bool concealedType = false)
        {
            var isSet = false;
            var types = new List<string>();
            types.Add(stringPasteboardType);

            if (transientType)
            {
                types.Add(transientPasteboardType);
            }
            if (concealedType)
            {
                types.Add(concealedPasteboardType);
            }
            new NSObject().InvokeOnMainThread(() => 
            {
                NSPasteboard.GeneralPasteboard.DeclareTypes(types.ToArray(), null);

                isSet = NSPasteboard.GeneralPasteboard.SetStringForType(text, stringPasteboardType);
                if (transientType)
                {
                    NSPasteboard.GeneralPasteboard.SetStringForType(text, transientPasteboardType);
                }
                if (concealedType)
                {
                    NSPasteboard.GeneralPasteboard.SetStringForType(text, concealedPasteboardType);
                }
            });

            return isSet;
        }

        private static bool Clear()
        {
            EnableClipboard();
            bool cleared = false;
            // ClearContents returns the new change count, so any positive value counts as cleared.
            new NSObject().InvokeOnMainThread(delegate { cleared = NSPasteboard.GeneralPasteboard.ClearContents() > 0; });
            return cleared;
        }

        /// <summary>
        /// Keeps the text that was on the pasteboard at construction. Every half second a repeating
        /// timer writes it back with the same transient and concealed markers, overwriting whatever
        /// another application put there, until Dispose stops the timer.
        /// </summary>
        private sealed class ClipboardEventDisabler
            : IDisposable
        {
            private readonly string pasteboardValue;
            private readonly NSTimer timer;

            public ClipboardEventDisabler()
            {
                pasteboardValue = NSPasteboard.GeneralPasteboard.GetStringForType(stringPasteboardType);
                var isConcealed = NSPasteboard.GeneralPasteboard.Types.Contains(concealedPasteboardType);
                var isTranscient = NSPasteboard.GeneralPasteboard.Types.Contains(transientPasteboardType);
                timer = NSTimer.CreateRepeatingScheduledTimer(0.5, (NSTimer timer) =>
                {
                    if (this.timer.IsValid)
                    {
                        ClipboardManager.SetText(pasteboardValue, isTranscient, isConcealed);
                    }
                });
            }

            public void Dispose()
            {
                timer.Invalidate();
                timer.Dispose();
            }
        }

        /// <summary>
        /// Writes the resolved text with no countdown and no guard, so it stays until replaced. The
        /// exception is a countdown from an earlier secure copy that is still running, which clears
        /// this text as well.
        /// </summary>
        private static bool CopyLegacy(ConnectionEngine engine, string value, bool isSensitive, bool showEmptyMessage, bool isConcealed = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);    
            if (string.IsNullOrEmpty(value))
            {
                UIService.ShowMessage(MsgResources.NothingToCopyToTtheClipboard);
                return false;
            }

            if (OptionManager.Options.HideApplicationOnCopy)
            {
                HideApplication();
            }

            value = ActionService.ResolveSensitiveOrPassword(engine, value);
            return ClipboardManager.SetText(value, concealedType: isConcealed);
        }
        
        /// <summary>
        /// Only the first value is checked for emptiness. All values are resolved and passed with
        /// the default delay to the paste-once pasteboard, and success is reported without any
        /// result from that call.
        /// </summary>
        private static bool CopySecure(ConnectionEngine engine, (string Value, bool IsSensitive)[] properties, bool showEmptyMessage = false, bool isConcealed = false)
        {
            EngineCurrencyManager.AssertNotNull(ref engine, true);
            if (properties.IsNullOrEmpty() || string.IsNullOrEmpty(properties[0].Value))
            {
                UIService.ShowMessage(MsgResources.NothingToCopyToTtheClipboard);
                return false;
            }

            var values = properties.Select(p => ActionService.ResolveSensitiveOrPassword(engine, p.Value)).ToArray();

            if (OptionManager.Options.HideApplicationOnCopy)
            {
                HideApplication();
            }

            extendedPasteboard.SetPasteOnceClipboardData(values, DefaultClearClipboardDelay);
            return true;
        }

        private static bool CopySecure(ConnectionEngine engine, string value, bool isSensitive = false, bool showEmptyMessage = false, bool isConcealed = false)
        {
            // Empty input shows a tray tooltip here, where the other paths show a message.
            if (string.IsNullOrEmpty(value))
            {
                TrayNotifierManager.ShowStatusToolTip(MsgResources.ClipboardNotification, MsgResources.NothingToCopyToTtheClipboard, null);
                return false;
            }
            value = ActionService.ResolveSensitiveOrPassword(engine, value);
            // The countdown is armed before the write, so it runs even if the write fails.
            CurrentClearClipboardDelay = DefaultClearClipboardDelay;

            if (ClipboardManager.SetText(value, concealedType: isConcealed))
            {
                if (OptionManager.Options.HideApplicationOnCopy)
                {
                    HideApplication();
                }

                // Starts a guard holding the text just written; the countdown later disposes it
                // and clears the pasteboard.
                DisableClipboard();
                return true;
            }
            else
            {
                return false;
            }
        }

        private static void DisableClipboard()
        {
            // The previous guard is disposed so that its timer stops before a new one captures the
            // current text.
            if (disabler != null)
            {
                disabler.Dispose();
            }

            disabler = new ClipboardEventDisabler();
        }

        private static void EnableClipboard()
        {
            disabler?.Dispose();
            disabler = null;
        }

        private static void HideApplication()
        {
            // Hides every running instance with this application's bundle identifier, not only the
            // current process.
            foreach (var application in NSRunningApplication.GetRunningApplications(NSBundle.MainBundle.BundleIdentifier))
            {
                application.Hide();
            }
        }
    }
}
