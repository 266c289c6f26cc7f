/*
 * Exposes boolean entries of the native FreeRDP settings object as .NET properties on the partial
 * NativeRdp class. Every accessor first turns the entry's name string into a key through
 * GetKeyForName and throws if the key is negative. It then calls the matching Ffi get or set
 * function on the settings pointer that Ffi.GetSettings returns for Handle. A setter raises
 * OnSettingChanged, with this instance and the matching Settings value, only when the native set
 * call returns true. Nothing is cached, so every read and write goes to the native side through
 * whatever Handle holds at that moment.
 */
using System;
using Daldevel.Rdp.Native.EventArgs;


namespace Daldevel.Rdp.Native
{
    public partial class NativeRdp : IDisposable
    {
        /// <summary>
        /// Maps to the native entry named "FreeRDP_PromptForCredentials". The getter and the setter
        /// each look up that string on their own, so editing it in one accessor and not the other
        /// would make reads and writes hit different entries or fail separately.
        /// </summary>
        public bool PromptForCredentials
        {
            get
            {
                // The lookup runs on every get, not once per instance. Its result is read as a
                // signed native integer in which any negative value means the name is unknown.
                var key = GetKeyForName("FreeRDP_PromptForCredentials");
                // Only negative keys are rejected. A lookup that returns -1 throws here, while 0
                // passes and is handed to the native getter as a real key.
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_PromptForCredentials not found");
                // The settings pointer is fetched from Handle on each call, so the result shows
                // the native value at this moment, including changes made outside this wrapper.
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                // The setter repeats the lookup and the check before it touches native state. An
                // unknown name therefore throws before any write is tried, and no event is raised.
                var key = GetKeyForName("FreeRDP_PromptForCredentials");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_PromptForCredentials not found");

                // The event depends on the native return value. When it is true, listeners are
                // told. When it is false, the setter returns with no exception and no event. No
                // comparison with the old value is made, so assigning the value already stored
                // still raises the event whenever the native call returns true.
                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_PromptForCredentials);
            }
        }

        /// <summary>
        /// Reads and writes the "FreeRDP_RdpSecurity" entry and reports
        /// Settings.FreeRDP_RdpSecurity to listeners. The string and the enum member must name the
        /// same entry, so that a handler reading the property back sees the setting it was told
        /// about.
        /// </summary>
        public bool RdpSecurity
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RdpSecurity");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RdpSecurity not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RdpSecurity");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RdpSecurity not found");

                // Listeners get the Settings value, not the new bool. A handler that needs the
                // value must read RdpSecurity again, which costs another key lookup and another
                // native read.
                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RdpSecurity);
            }
        }

        /// <summary>
        /// Uses its own key, separate from RdpSecurity. Setting one of the two security flags here
        /// never changes the other, so any link between them is left to the caller or the native
        /// side.
        /// </summary>
        public bool RdstlsSecurity
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RdstlsSecurity");
                // The thrown type is plain Exception, so callers cannot catch a narrower type to
                // tell a missing key apart from other failures. Only the message, which carries
                // the entry name, tells them apart.
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RdstlsSecurity not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RdstlsSecurity");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RdstlsSecurity not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RdstlsSecurity);
            }
        }

        /// <summary>
        /// Clipboard redirection flag. Like every property here, it throws on get as well as on set
        /// when the name does not resolve, so even reading it can fail.
        /// </summary>
        public bool RedirectClipboard
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectClipboard");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectClipboard not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectClipboard");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectClipboard not found");

                // The null-conditional invoke means a successful write with no subscribers just
                // returns. Handlers run on the setter's thread before the assignment finishes. An
                // exception thrown in a handler therefore comes out of the assignment after the
                // native value has already been written.
                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectClipboard);
            }
        }

        /// <summary>
        /// Drive redirection flag. It is stored under its own key, separate from RedirectHomeDrive,
        /// and this code never sets one flag from the other.
        /// </summary>
        public bool RedirectDrives
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectDrives");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectDrives not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectDrives");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectDrives not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectDrives);
            }
        }

        /// <summary>
        /// Home-drive flag with its own lookup and event. Writing it raises an event only for
        /// Settings.FreeRDP_RedirectHomeDrive, not for RedirectDrives.
        /// </summary>
        public bool RedirectHomeDrive
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectHomeDrive");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectHomeDrive not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectHomeDrive");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectHomeDrive not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectHomeDrive);
            }
        }

        /// <summary>
        /// Parallel-port flag, using the same lookup, check and conditional event as the other
        /// setters in this class.
        /// </summary>
        public bool RedirectParallelPorts
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectParallelPorts");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectParallelPorts not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectParallelPorts");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectParallelPorts not found");

                // The native set function gets the settings pointer, the key just resolved, and
                // the raw bool. No check is made on value, since both true and false are valid
                // inputs.
                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectParallelPorts);
            }
        }

        /// <summary>
        /// Printer redirection flag. A read goes straight to native state, so the result reflects
        /// any earlier successful set made through this class or otherwise.
        /// </summary>
        public bool RedirectPrinters
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectPrinters");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectPrinters not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectPrinters");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectPrinters not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectPrinters);
            }
        }

        /// <summary>
        /// Serial-port flag. Its getter and setter use identical lookup strings, which keeps reads
        /// and writes on the same native entry.
        /// </summary>
        public bool RedirectSerialPorts
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectSerialPorts");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectSerialPorts not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectSerialPorts");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectSerialPorts not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectSerialPorts);
            }
        }

        /// <summary>
        /// Smart-card redirection flag. It is separate from SmartcardEmulation and SmartcardLogon
        /// below, each with its own key and its own Settings value in the event.
        /// </summary>
        public bool RedirectSmartCards
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectSmartCards");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectSmartCards not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectSmartCards");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectSmartCards not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectSmartCards);
            }
        }

        /// <summary>
        /// The lookup string "FreeRDP_RedirectWebAuthN" must match the native entry name character
        /// for character, case included. Any mismatch gives a negative key and the exception below.
        /// </summary>
        public bool RedirectWebAuthN
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectWebAuthN");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectWebAuthN not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectWebAuthN");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RedirectWebAuthN not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectWebAuthN);
            }
        }

        /// <summary>
        /// RefreshRect flag. On a failed native set, the setter gives no sign of failure, so a
        /// caller that needs to confirm a write must read the property back.
        /// </summary>
        public bool RefreshRect
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RefreshRect");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RefreshRect not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RefreshRect");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RefreshRect not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RefreshRect);
            }
        }

        /// <summary>
        /// Entry named as it stands, with the same get and set pattern. The Settings member passed
        /// to listeners is FreeRDP_RemdeskVirtualChannel.
        /// </summary>
        public bool RemdeskVirtualChannel
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemdeskVirtualChannel");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemdeskVirtualChannel not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemdeskVirtualChannel");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemdeskVirtualChannel not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemdeskVirtualChannel);
            }
        }

        /// <summary>
        /// Language-bar flag, with the same get and set pattern as the other properties.
        /// </summary>
        public bool RemoteAppLanguageBarSupported
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteAppLanguageBarSupported");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteAppLanguageBarSupported not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteAppLanguageBarSupported");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteAppLanguageBarSupported not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteAppLanguageBarSupported);
            }
        }

        /// <summary>
        /// Remote application mode flag. Like every setter here, it raises at most one event per
        /// assignment, and only after the native call has returned true.
        /// </summary>
        public bool RemoteApplicationMode
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteApplicationMode");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteApplicationMode not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteApplicationMode");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteApplicationMode not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteApplicationMode);
            }
        }

        /// <summary>
        /// Remote assistance mode flag. It is independent of RemoteAssistanceRequestControl in this
        /// code, and setting one never changes the other.
        /// </summary>
        public bool RemoteAssistanceMode
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteAssistanceMode");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteAssistanceMode not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteAssistanceMode");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteAssistanceMode not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteAssistanceMode);
            }
        }

        /// <summary>
        /// Request-control flag, with its own key lookup on each access.
        /// </summary>
        public bool RemoteAssistanceRequestControl
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteAssistanceRequestControl");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteAssistanceRequestControl not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteAssistanceRequestControl");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteAssistanceRequestControl not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteAssistanceRequestControl);
            }
        }

        /// <summary>
        /// Console audio flag. Reading it never raises an event, because only the setter calls
        /// OnSettingChanged.
        /// </summary>
        public bool RemoteConsoleAudio
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteConsoleAudio");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteConsoleAudio not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteConsoleAudio");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteConsoleAudio not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteConsoleAudio);
            }
        }

        /// <summary>
        /// Credential guard flag. A negative key makes both accessors throw before Ffi.GetSettings
        /// is called, so no native call is made for an unknown name.
        /// </summary>
        public bool RemoteCredentialGuard
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteCredentialGuard");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteCredentialGuard not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteCredentialGuard");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteCredentialGuard not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteCredentialGuard);
            }
        }

        /// <summary>
        /// First of three RemoteFX-named flags, each with its own key and event value. This code
        /// does not keep any relation among RemoteFxCodec, RemoteFxImageCodec and RemoteFxOnly.
        /// </summary>
        public bool RemoteFxCodec
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteFxCodec");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteFxCodec not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteFxCodec");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteFxCodec not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteFxCodec);
            }
        }

        /// <summary>
        /// Image codec flag. Writing it reports Settings.FreeRDP_RemoteFxImageCodec only, even
        /// where listeners might care about the related codec flags.
        /// </summary>
        public bool RemoteFxImageCodec
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteFxImageCodec");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteFxImageCodec not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteFxImageCodec");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteFxImageCodec not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteFxImageCodec);
            }
        }

        /// <summary>
        /// RemoteFxOnly flag. Setting it true does not switch on RemoteFxCodec here, so callers
        /// that need both must assign both, and each assignment raises its own event.
        /// </summary>
        public bool RemoteFxOnly
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteFxOnly");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteFxOnly not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteFxOnly");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RemoteFxOnly not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteFxOnly);
            }
        }

        /// <summary>
        /// Restricted admin "required" flag, kept apart from the "supported" flag below. The two
        /// are separate keys and neither setter changes the other.
        /// </summary>
        public bool RestrictedAdminModeRequired
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RestrictedAdminModeRequired");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RestrictedAdminModeRequired not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RestrictedAdminModeRequired");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RestrictedAdminModeRequired not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RestrictedAdminModeRequired);
            }
        }

        /// <summary>
        /// Restricted admin "supported" flag, with the same pattern as the "required" flag.
        /// </summary>
        public bool RestrictedAdminModeSupported
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RestrictedAdminModeSupported");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RestrictedAdminModeSupported not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RestrictedAdminModeSupported");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_RestrictedAdminModeSupported not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_RestrictedAdminModeSupported);
            }
        }

        /// <summary>
        /// Salted checksum flag. Two accessors run two lookups, so a read-modify-write such as
        /// toggling costs two name resolutions and two native calls.
        /// </summary>
        public bool SaltedChecksum
        {
            get
            {
                var key = GetKeyForName("FreeRDP_SaltedChecksum");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SaltedChecksum not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_SaltedChecksum");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SaltedChecksum not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_SaltedChecksum);
            }
        }

        /// <summary>
        /// Preconnection PDU flag, with the same lookup, check and conditional event.
        /// </summary>
        public bool SendPreconnectionPdu
        {
            get
            {
                var key = GetKeyForName("FreeRDP_SendPreconnectionPdu");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SendPreconnectionPdu not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_SendPreconnectionPdu");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SendPreconnectionPdu not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_SendPreconnectionPdu);
            }
        }

        /// <summary>
        /// License-required flag, with the standard pattern: resolve the name, reject negative
        /// keys, then do the native get or set.
        /// </summary>
        public bool ServerLicenseRequired
        {
            get
            {
                var key = GetKeyForName("FreeRDP_ServerLicenseRequired");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_ServerLicenseRequired not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_ServerLicenseRequired");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_ServerLicenseRequired not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_ServerLicenseRequired);
            }
        }

        /// <summary>
        /// Server mode flag. It is reached through the same settings pointer from Handle as every
        /// other property in this class.
        /// </summary>
        public bool ServerMode
        {
            get
            {
                var key = GetKeyForName("FreeRDP_ServerMode");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_ServerMode not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_ServerMode");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_ServerMode not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_ServerMode);
            }
        }

        /// <summary>
        /// Smart sizing flag. Listeners get Settings.FreeRDP_SmartSizing and must read this
        /// property to learn whether it is now on or off.
        /// </summary>
        public bool SmartSizing
        {
            get
            {
                var key = GetKeyForName("FreeRDP_SmartSizing");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SmartSizing not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_SmartSizing");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SmartSizing not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_SmartSizing);
            }
        }

        /// <summary>
        /// Smart-card emulation flag, separate from RedirectSmartCards and SmartcardLogon.
        /// </summary>
        public bool SmartcardEmulation
        {
            get
            {
                var key = GetKeyForName("FreeRDP_SmartcardEmulation");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SmartcardEmulation not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_SmartcardEmulation");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SmartcardEmulation not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_SmartcardEmulation);
            }
        }

        /// <summary>
        /// Smart-card logon flag, with its own key and event value.
        /// </summary>
        public bool SmartcardLogon
        {
            get
            {
                var key = GetKeyForName("FreeRDP_SmartcardLogon");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SmartcardLogon not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_SmartcardLogon");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SmartcardLogon not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_SmartcardLogon);
            }
        }

        /// <summary>
        /// Software GDI flag, read and written directly against native state on each access.
        /// </summary>
        public bool SoftwareGdi
        {
            get
            {
                var key = GetKeyForName("FreeRDP_SoftwareGdi");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SoftwareGdi not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_SoftwareGdi");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SoftwareGdi not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_SoftwareGdi);
            }
        }

        /// <summary>
        /// Beep flag. Its getter has no side effects beyond the lookup and the native read.
        /// </summary>
        public bool SoundBeepsEnabled
        {
            get
            {
                var key = GetKeyForName("FreeRDP_SoundBeepsEnabled");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SoundBeepsEnabled not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_SoundBeepsEnabled");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SoundBeepsEnabled not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_SoundBeepsEnabled);
            }
        }

        /// <summary>
        /// Monitor-spanning flag. A failed native write leaves listeners unaware, because the event
        /// is raised only on a true return.
        /// </summary>
        public bool SpanMonitors
        {
            get
            {
                var key = GetKeyForName("FreeRDP_SpanMonitors");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SpanMonitors not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_SpanMonitors");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SpanMonitors not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_SpanMonitors);
            }
        }

        /// <summary>
        /// The lookup string must match the native entry name exactly as spelled here. The same
        /// spelling is used in the getter, the setter and the Settings member.
        /// </summary>
        public bool SupportAsymetricKeys
        {
            get
            {
                var key = GetKeyForName("FreeRDP_SupportAsymetricKeys");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SupportAsymetricKeys not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_SupportAsymetricKeys");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SupportAsymetricKeys not found");

                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportAsymetricKeys);
            }
        }

        /// <summary>
        /// Display control flag, the last property in this file, following the same lookup, check,
        /// native call and conditional event as all the others.
        /// </summary>
        public bool SupportDisplayControl
        {
            get
            {
                var key = GetKeyForName("FreeRDP_SupportDisplayControl");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SupportDisplayControl not found");
                return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_SupportDisplayControl");
                if (key.ToInt64() < 0)
                    throw new Exception($"key FreeRDP_SupportDisplayControl not found");

                // After a true return, listeners receive Settings.FreeRDP_SupportDisplayControl.
                // When adding a property, copy this line with the enum member that matches the new
                // lookup string, or listeners will be told about the wrong setting.
                if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value))
                    OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportDisplayControl);
            }
        }
    }
}
