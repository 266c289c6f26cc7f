/*
 * Exposes the native session's text settings as nullable string properties, each tied to one fixed
 * key name. Every get or set first turns that name into a key with GetKeyForName and throws if the
 * key is negative. It then fetches the settings object from Handle through Ffi.GetSettings and
 * reads with GetString or writes with SetString. A setter raises OnSettingChanged with the
 * matching Settings member only when SetString returns true, so a rejected write is silent.
 * Nothing is cached between calls: each access repeats the name lookup and the settings fetch.
 */
using System;

namespace Daldevel.Rdp.Native
{
    public partial class NativeRdp : IDisposable
    {
        /// <summary>
        /// Every property below repeats this shape. The quoted key name, the two exception messages
        /// and the Settings member in the setter must all name the same setting, or the event will
        /// report a different setting from the one written.
        /// </summary>
        public string? GatewayDomain
        {
            get
            {
                // The key is looked up afresh on each read. A key of -1 throws below, while 0 or
                // any positive key counts as found and goes on to GetString.
                var key = GetKeyForName("FreeRDP_GatewayDomain");
                if (key.ToInt64() < 0)
                {
                    // A plain Exception with the key name in its message is thrown, so callers
                    // cannot catch this case by a narrower type. The settings object is never
                    // fetched for an unknown key.
                    throw new Exception("key FreeRDP_GatewayDomain not found");
                }
                // The settings object is fetched from Handle at every access, so the read goes to
                // whatever Handle refers to now. The result may be null and is returned unchanged.
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_GatewayDomain");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayDomain not found");
                }
                // The value is passed through as given, null included. SetString's boolean result
                // alone decides whether anyone is told.
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                // When SetString returns false, the setter neither throws nor notifies. A caller
                // that needs to know the write took must read the property back.
                if (result)
                {
                    // This runs synchronously after SetString succeeded, with this instance as
                    // sender. An exception from a handler leaves the setter even though the write
                    // has already returned true.
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_GatewayDomain);
                }
            }
        }

        /// <summary>
        /// The value is not compared before writing. Assigning the hostname already stored still
        /// raises the event whenever SetString returns true.
        /// </summary>
        public string? GatewayHostname
        {
            get
            {
                var key = GetKeyForName("FreeRDP_GatewayHostname");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayHostname not found");
                }
                // GetString's result is returned directly, null included. The key used here was
                // checked non-negative just above.
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_GatewayHostname");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayHostname not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_GatewayHostname);
                }
            }
        }

        /// <summary>
        /// The getter never raises an event; only a successful set does. Reading this string any
        /// number of times leaves subscribers untouched.
        /// </summary>
        public string? GatewayHttpExtAuthBearer
        {
            get
            {
                var key = GetKeyForName("FreeRDP_GatewayHttpExtAuthBearer");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayHttpExtAuthBearer not found");
                }
                // This getter adds no default of its own. A value never written comes back as
                // whatever GetString returns for the key.
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_GatewayHttpExtAuthBearer");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayHttpExtAuthBearer not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_GatewayHttpExtAuthBearer);
                }
            }
        }

        /// <summary>
        /// The getter and setter each make their own GetKeyForName call, so even a pure write pays
        /// for one name lookup before the settings fetch.
        /// </summary>
        public string? GatewayHttpMsUserAgent
        {
            get
            {
                var key = GetKeyForName("FreeRDP_GatewayHttpMsUserAgent");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayHttpMsUserAgent not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_GatewayHttpMsUserAgent");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayHttpMsUserAgent not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_GatewayHttpMsUserAgent);
                }
            }
        }

        /// <summary>
        /// Assigning null forwards null to SetString unchanged. Whether that clears the stored text
        /// is decided there, and the event follows only a true result.
        /// </summary>
        public string? GatewayHttpReferer
        {
            get
            {
                var key = GetKeyForName("FreeRDP_GatewayHttpReferer");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayHttpReferer not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_GatewayHttpReferer");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayHttpReferer not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_GatewayHttpReferer);
                }
            }
        }

        /// <summary>
        /// With no handlers attached, the null-conditional invoke skips the call, yet the write
        /// itself still happens.
        /// </summary>
        public string? GatewayHttpUserAgent
        {
            get
            {
                var key = GetKeyForName("FreeRDP_GatewayHttpUserAgent");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayHttpUserAgent not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_GatewayHttpUserAgent");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayHttpUserAgent not found");
                }
                // Because nothing compares old and new text, an assignment of the value already
                // held still goes all the way to SetString.
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_GatewayHttpUserAgent);
                }
            }
        }

        /// <summary>
        /// The value is read and written as plain text through GetString and SetString. The event
        /// argument names only the setting, never the new value.
        /// </summary>
        public string? GatewayPassword
        {
            get
            {
                var key = GetKeyForName("FreeRDP_GatewayPassword");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayPassword not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_GatewayPassword");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayPassword not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_GatewayPassword);
                }
            }
        }

        /// <summary>
        /// The URL is stored as given, with no parsing or validation in this property. A malformed
        /// value reaches SetString, and only its boolean result matters.
        /// </summary>
        public string? GatewayUrl
        {
            get
            {
                var key = GetKeyForName("FreeRDP_GatewayUrl");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayUrl not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_GatewayUrl");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayUrl not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_GatewayUrl);
                }
            }
        }

        /// <summary>
        /// The order inside the setter is fixed: key check, settings fetch, write, then event.
        /// Moving the event before SetString would announce values that were rejected.
        /// </summary>
        public string? GatewayUsername
        {
            get
            {
                var key = GetKeyForName("FreeRDP_GatewayUsername");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayUsername not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_GatewayUsername");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_GatewayUsername not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_GatewayUsername);
                }
            }
        }

        /// <summary>
        /// An unknown key fails the same way on read and on write, so code that only reads this
        /// property still throws when the key is missing.
        /// </summary>
        public string? HomePath
        {
            get
            {
                var key = GetKeyForName("FreeRDP_HomePath");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_HomePath not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_HomePath");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_HomePath not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                // The null-conditional reads OnSettingChanged once before invoking it. A handler
                // removed between the check and the call therefore cannot turn this into a call on
                // null.
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_HomePath);
                }
            }
        }

        /// <summary>
        /// The key name literal appears four times here: in both lookups and both messages.
        /// Renaming the setting means changing all four plus the Settings member, since none is
        /// derived from the others.
        /// </summary>
        public string? ImeFileName
        {
            get
            {
                var key = GetKeyForName("FreeRDP_ImeFileName");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_ImeFileName not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_ImeFileName");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_ImeFileName not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ImeFileName);
                }
            }
        }

        /// <summary>
        /// The text comes back from GetString untouched. Empty text and null are whatever the
        /// native side returns; neither is normalized here.
        /// </summary>
        public string? KerberosArmor
        {
            get
            {
                var key = GetKeyForName("FreeRDP_KerberosArmor");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosArmor not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_KerberosArmor");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosArmor not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KerberosArmor);
                }
            }
        }

        /// <summary>
        /// Any negative key counts as not found, so -2 throws just as -1 does. A key of 7 passes
        /// and is handed to GetString unchanged.
        /// </summary>
        public string? KerberosCache
        {
            get
            {
                var key = GetKeyForName("FreeRDP_KerberosCache");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosCache not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_KerberosCache");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosCache not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KerberosCache);
                }
            }
        }

        /// <summary>
        /// The event is raised from inside the setter. A handler that assigns another property
        /// re-enters this class before the outer assignment has returned.
        /// </summary>
        public string? KerberosKdcUrl
        {
            get
            {
                var key = GetKeyForName("FreeRDP_KerberosKdcUrl");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosKdcUrl not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_KerberosKdcUrl");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosKdcUrl not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KerberosKdcUrl);
                }
            }
        }

        /// <summary>
        /// The value is passed on verbatim, with no check on its contents in this property.
        /// </summary>
        public string? KerberosKeytab
        {
            get
            {
                var key = GetKeyForName("FreeRDP_KerberosKeytab");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosKeytab not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_KerberosKeytab");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosKeytab not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KerberosKeytab);
                }
            }
        }

        /// <summary>
        /// The value is held as text rather than a number, so the caller supplies the exact string
        /// form. No conversion or range check happens at this layer.
        /// </summary>
        public string? KerberosLifeTime
        {
            get
            {
                var key = GetKeyForName("FreeRDP_KerberosLifeTime");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosLifeTime not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_KerberosLifeTime");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosLifeTime not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KerberosLifeTime);
                }
            }
        }

        /// <summary>
        /// Each call goes through Ffi.GetSettings(Handle) rather than a stored settings reference,
        /// so the property follows Handle if it changes between calls.
        /// </summary>
        public string? KerberosRealm
        {
            get
            {
                var key = GetKeyForName("FreeRDP_KerberosRealm");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosRealm not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_KerberosRealm");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosRealm not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KerberosRealm);
                }
            }
        }

        /// <summary>
        /// This is handled as string-only, like KerberosLifeTime. The two are separate keys, so
        /// setting one raises the event only for its own Settings member.
        /// </summary>
        public string? KerberosRenewableLifeTime
        {
            get
            {
                var key = GetKeyForName("FreeRDP_KerberosRenewableLifeTime");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosRenewableLifeTime not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_KerberosRenewableLifeTime");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosRenewableLifeTime not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KerberosRenewableLifeTime);
                }
            }
        }

        /// <summary>
        /// A failed lookup throws before any native read or write, so no write begins. A failed
        /// SetString leaves the event unraised.
        /// </summary>
        public string? KerberosStartTime
        {
            get
            {
                var key = GetKeyForName("FreeRDP_KerberosStartTime");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosStartTime not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_KerberosStartTime");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KerberosStartTime not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KerberosStartTime);
                }
            }
        }

        /// <summary>
        /// The getter's string? type allows null, so callers must handle a null result even when
        /// the key exists.
        /// </summary>
        public string? KeyboardPipeName
        {
            get
            {
                var key = GetKeyForName("FreeRDP_KeyboardPipeName");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KeyboardPipeName not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_KeyboardPipeName");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KeyboardPipeName not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KeyboardPipeName);
                }
            }
        }

        /// <summary>
        /// The list travels as one string. Splitting or joining entries is left to the caller and
        /// the native side; none of it happens here.
        /// </summary>
        public string? KeyboardRemappingList
        {
            get
            {
                var key = GetKeyForName("FreeRDP_KeyboardRemappingList");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KeyboardRemappingList not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_KeyboardRemappingList");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_KeyboardRemappingList not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KeyboardRemappingList);
                }
            }
        }

        /// <summary>
        /// The key passed to GetString or SetString is always the one obtained and checked in the
        /// same accessor, never one left over from an earlier call.
        /// </summary>
        public string? NtlmSamFile
        {
            get
            {
                var key = GetKeyForName("FreeRDP_NtlmSamFile");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_NtlmSamFile not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_NtlmSamFile");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_NtlmSamFile not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_NtlmSamFile);
                }
            }
        }

        /// <summary>
        /// Subscribers learn only that FreeRDP_Password changed. To get the new value they must
        /// read this property, which repeats the lookup and the GetString call.
        /// </summary>
        public string? Password
        {
            get
            {
                var key = GetKeyForName("FreeRDP_Password");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_Password not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_Password");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_Password not found");
                }
                // The old value is not read first, so this setter cannot tell a real change from
                // re-assigning the same text; both notify on success.
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_Password);
                }
            }
        }

        /// <summary>
        /// This is a key separate from Password. Writing one does not touch the other here, and
        /// each raises only its own Settings member.
        /// </summary>
        public string? PasswordHash
        {
            get
            {
                var key = GetKeyForName("FreeRDP_PasswordHash");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_PasswordHash not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_PasswordHash");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_PasswordHash not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_PasswordHash);
                }
            }
        }

        /// <summary>
        /// Catching Exception around an assignment here catches two cases: the unknown-key
        /// exception and any exception a change handler throws. Both leave through the setter.
        /// </summary>
        public string? Pkcs11Module
        {
            get
            {
                var key = GetKeyForName("FreeRDP_Pkcs11Module");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_Pkcs11Module not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_Pkcs11Module");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_Pkcs11Module not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_Pkcs11Module);
                }
            }
        }

        /// <summary>
        /// The whole text goes to SetString in one call. The event fires once per successful
        /// assignment, not once per item within the text.
        /// </summary>
        public string? PkinitAnchors
        {
            get
            {
                var key = GetKeyForName("FreeRDP_PkinitAnchors");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_PkinitAnchors not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_PkinitAnchors");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_PkinitAnchors not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_PkinitAnchors);
                }
            }
        }

        /// <summary>
        /// The getter and setter share no state. A read right after a rejected write returns what
        /// GetString gives, which need not be the value just assigned.
        /// </summary>
        public string? PlayRemoteFxFile
        {
            get
            {
                var key = GetKeyForName("FreeRDP_PlayRemoteFxFile");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_PlayRemoteFxFile not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_PlayRemoteFxFile");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_PlayRemoteFxFile not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_PlayRemoteFxFile);
                }
            }
        }

        /// <summary>
        /// This is handled as string? like the rest, so the value must be supplied as text. No
        /// encoding step happens in this property.
        /// </summary>
        public string? PreconnectionBlob
        {
            get
            {
                var key = GetKeyForName("FreeRDP_PreconnectionBlob");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_PreconnectionBlob not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_PreconnectionBlob");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_PreconnectionBlob not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_PreconnectionBlob);
                }
            }
        }

        /// <summary>
        /// Notification uses the Settings member rather than the name string. A misspelt member
        /// fails to compile, while a misspelt quoted name only fails at run time with the not-found
        /// exception.
        /// </summary>
        public string? ProxyHostname
        {
            get
            {
                var key = GetKeyForName("FreeRDP_ProxyHostname");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_ProxyHostname not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_ProxyHostname");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_ProxyHostname not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ProxyHostname);
                }
            }
        }

        /// <summary>
        /// The exception text repeats the key, so a failed lookup names exactly which setting was
        /// missing.
        /// </summary>
        public string? ProxyPassword
        {
            get
            {
                var key = GetKeyForName("FreeRDP_ProxyPassword");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_ProxyPassword not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_ProxyPassword");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_ProxyPassword not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ProxyPassword);
                }
            }
        }

        /// <summary>
        /// The proxy settings are separate keys. Assigning them one after another raises up to
        /// three events, each after its own successful write.
        /// </summary>
        public string? ProxyUsername
        {
            get
            {
                var key = GetKeyForName("FreeRDP_ProxyUsername");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_ProxyUsername not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_ProxyUsername");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_ProxyUsername not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ProxyUsername);
                }
            }
        }

        /// <summary>
        /// The argument text is passed as one string, with no splitting or quoting here. The
        /// literal and the Settings member keep the same spelling.
        /// </summary>
        public string? RDP2TCPArgs
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RDP2TCPArgs");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RDP2TCPArgs not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RDP2TCPArgs");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RDP2TCPArgs not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RDP2TCPArgs);
                }
            }
        }

        /// <summary>
        /// A null assignment is forwarded to SetString. If SetString returns true, the event fires
        /// just as it does for non-empty text.
        /// </summary>
        public string? ReaderName
        {
            get
            {
                var key = GetKeyForName("FreeRDP_ReaderName");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_ReaderName not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_ReaderName");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_ReaderName not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ReaderName);
                }
            }
        }

        /// <summary>
        /// The text is stored and returned as-is. Nothing in this property compares it with another
        /// value or inspects it.
        /// </summary>
        public string? RedirectionAcceptedCert
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectionAcceptedCert");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RedirectionAcceptedCert not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectionAcceptedCert");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RedirectionAcceptedCert not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RedirectionAcceptedCert);
                }
            }
        }

        /// <summary>
        /// The redirection properties do no cross-checks. Setting the domain leaves
        /// RedirectionUsername and the target names as they are.
        /// </summary>
        public string? RedirectionDomain
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectionDomain");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RedirectionDomain not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectionDomain");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RedirectionDomain not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RedirectionDomain);
                }
            }
        }

        /// <summary>
        /// Besides the read or write itself, every access makes two further calls, GetKeyForName
        /// and Ffi.GetSettings. A loop over these properties repeats that work on each pass.
        /// </summary>
        public string? RedirectionTargetFQDN
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectionTargetFQDN");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RedirectionTargetFQDN not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectionTargetFQDN");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RedirectionTargetFQDN not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RedirectionTargetFQDN);
                }
            }
        }

        /// <summary>
        /// This stores one text value, like the FQDN property. The two target names are independent
        /// keys, and no rule here keeps them consistent.
        /// </summary>
        public string? RedirectionTargetNetBiosName
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectionTargetNetBiosName");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RedirectionTargetNetBiosName not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectionTargetNetBiosName");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RedirectionTargetNetBiosName not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RedirectionTargetNetBiosName);
                }
            }
        }

        /// <summary>
        /// The event passes this instance as sender, so one handler can serve many sessions by
        /// checking the sender before acting.
        /// </summary>
        public string? RedirectionUsername
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RedirectionUsername");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RedirectionUsername not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RedirectionUsername");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RedirectionUsername not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RedirectionUsername);
                }
            }
        }

        /// <summary>
        /// The command line is forwarded as a single string. Embedded quotes or spaces are passed
        /// through untouched.
        /// </summary>
        public string? RemoteApplicationCmdLine
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteApplicationCmdLine");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RemoteApplicationCmdLine not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteApplicationCmdLine");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RemoteApplicationCmdLine not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RemoteApplicationCmdLine);
                }
            }
        }

        /// <summary>
        /// An unknown key throws with only the key name in the message. No inner exception or other
        /// detail is attached.
        /// </summary>
        public string? RemoteApplicationFile
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteApplicationFile");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RemoteApplicationFile not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteApplicationFile");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RemoteApplicationFile not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RemoteApplicationFile);
                }
            }
        }

        /// <summary>
        /// The value is text, not a Guid, and no parsing happens. A malformed string reaches
        /// SetString, and only its boolean result decides whether the event is raised.
        /// </summary>
        public string? RemoteApplicationGuid
        {
            get
            {
                var key = GetKeyForName("FreeRDP_RemoteApplicationGuid");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RemoteApplicationGuid not found");
                }
                return GetString(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName("FreeRDP_RemoteApplicationGuid");
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key FreeRDP_RemoteApplicationGuid not found");
                }
                var result = SetString(Ffi.GetSettings(Handle), key, value);
                if (result)
                {
                    // The event is always the final step, reached only after SetString returns
                    // true. Any new property added here must copy this whole shape, including both
                    // lookups and the matching Settings member.
                    OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RemoteApplicationGuid);
                }
            }
        }
    }
}
