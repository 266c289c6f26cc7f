/*
 * Exposes pointer-valued FreeRDP settings as (pointer, length) tuple properties on NativeRdp, and
 * adds static helpers that split error codes and turn FreeRDP error and logon codes into managed
 * strings. Each property resolves its setting key by name through GetKeyForName and throws if the
 * key is negative. It then fetches the settings block from the instance Handle with
 * Ffi.GetSettings and reads or writes through the freerdp_settings pointer functions. Setters
 * raise OnSettingChanged with the matching Settings value only when the native set call returns
 * true. Getters pair the stored pointer with a count read from a companion key whose name adds the
 * suffix Length. The error helpers are static and need no instance or Handle.
 */
using System;
using System.Collections.Concurrent;

namespace Daldevel.Rdp.Native;

/// <summary>
/// Helper class over FreeRDP instance, manages event callbacks etc.
/// </summary>
public partial class NativeRdp : IDisposable
{
    /// <summary>
    /// Item1 is the native pointer and Item2 the length passed to FreeRDP, and every tuple property
    /// below uses this same shape. The setter hands the address straight to the native call and
    /// does nothing else with that memory in managed code. The getter builds the tuple from two
    /// separate native reads.
    /// </summary>
    public (nint, uint) MonitorDefArray
    {
        set
        {
            // The setting is found by its FreeRDP name string, and a negative key is treated as
            // "not found". This lookup runs on every access; it is not cached.
            var key = GetKeyForName("FreeRDP_MonitorDefArray");

            // ToInt64 compares the key as a signed 64-bit value, so a negative result such as -1
            // is caught whatever the pointer width. Throwing here stops the setter before the
            // settings block is touched and before any event can fire.
            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_MonitorDefArray not found");
            }

            // The settings block is taken from Handle on each call, so the property always works
            // on the settings the instance holds at that moment.
            var settings = Ffi.GetSettings(this.Handle);

            // UIntPtr widens the uint length to native size, so no overflow can happen here; for
            // example, a length of 3 becomes a native 3. If the native call returns false, nothing
            // else happens: no exception is thrown, no event fires and the caller gets no sign of
            // the failure.
            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                // Handlers learn which setting changed through the Settings enum value, not the
                // new value, and must read the property again to see it. The null-conditional call
                // lets this run with no subscriber attached.
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_MonitorDefArray);
            }
        }
        get
        {
            // The getter checks the pointer key before the length key, so if both names are
            // missing, the exception names the pointer key.
            var key = GetKeyForName("FreeRDP_MonitorDefArray");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_MonitorDefArray not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            // The count is not stored under the pointer key. It lives in a companion setting whose
            // name is the pointer key's name plus Length, and only the getter looks that key up.
            var keyLength = GetKeyForName("FreeRDP_MonitorDefArrayLength");

            // Unlike the setter, the getter also fails when the companion length key cannot be
            // resolved, even if the pointer key exists.
            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_MonitorDefArrayLength not found");
            }

            // The count is read as a uint32 from the companion key, separately from the pointer
            // read that follows.
            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            // The length is read before the pointer, and the two results come from separate native
            // calls that are only combined into one tuple here. A zero pointer is returned as it
            // stands, next to whatever count the length key holds.
            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Same pattern as MonitorDefArray, bound to FreeRDP_MonitorIds, with its count taken from
    /// FreeRDP_MonitorIdsLength.
    /// </summary>
    public (nint, uint) MonitorIds
    {
        set
        {
            var key = GetKeyForName("FreeRDP_MonitorIds");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_MonitorIds not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            // Only a true return from the native setter leads to OnSettingChanged with
            // Settings.FreeRDP_MonitorIds.
            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_MonitorIds);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_MonitorIds");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_MonitorIds not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_MonitorIdsLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_MonitorIdsLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_OrderSupport. Reading throws if either FreeRDP_OrderSupport or
    /// FreeRDP_OrderSupportLength is unknown, while writing needs only the first name to resolve.
    /// </summary>
    public (nint, uint) OrderSupport
    {
        set
        {
            var key = GetKeyForName("FreeRDP_OrderSupport");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_OrderSupport not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            // Item2 goes to the native setter as the length. This property does not write the
            // FreeRDP_OrderSupportLength key itself.
            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_OrderSupport);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_OrderSupport");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_OrderSupport not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_OrderSupportLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_OrderSupportLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Tuple over FreeRDP_Password51. The setter passes Item1 and Item2 through and signals
    /// Settings.FreeRDP_Password51 on success, and the getter reads the count from
    /// FreeRDP_Password51Length.
    /// </summary>
    public (nint, uint) Password51
    {
        set
        {
            var key = GetKeyForName("FreeRDP_Password51");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_Password51 not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            // A false return is dropped silently, so a caller that needs confirmation has to read
            // the property back.
            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_Password51);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_Password51");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_Password51 not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_Password51Length");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_Password51Length not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Shared pattern over FreeRDP_RdpServerCertificate. The returned pointer is the raw result of
    /// freerdp_settings_get_pointer, with no null check or conversion here.
    /// </summary>
    public (nint, uint) RdpServerCertificate
    {
        set
        {
            var key = GetKeyForName("FreeRDP_RdpServerCertificate");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RdpServerCertificate not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RdpServerCertificate);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_RdpServerCertificate");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RdpServerCertificate not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            // The count for this pointer comes from FreeRDP_RdpServerCertificateLength, and the
            // getter throws if that name does not resolve.
            var keyLength = GetKeyForName("FreeRDP_RdpServerCertificateLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RdpServerCertificateLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_RdpServerRsaKey. The setter raises OnSettingChanged with
    /// Settings.FreeRDP_RdpServerRsaKey only when the native write succeeds.
    /// </summary>
    public (nint, uint) RdpServerRsaKey
    {
        set
        {
            var key = GetKeyForName("FreeRDP_RdpServerRsaKey");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RdpServerRsaKey not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RdpServerRsaKey);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_RdpServerRsaKey");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RdpServerRsaKey not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_RdpServerRsaKeyLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RdpServerRsaKeyLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_ReceivedCapabilities, with the count read from
    /// FreeRDP_ReceivedCapabilitiesLength.
    /// </summary>
    public (nint, uint) ReceivedCapabilities
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ReceivedCapabilities");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ReceivedCapabilities not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ReceivedCapabilities);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ReceivedCapabilities");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ReceivedCapabilities not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_ReceivedCapabilitiesLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ReceivedCapabilitiesLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_ReceivedCapabilityData. Like the other properties, it resolves the key by name
    /// on every get and set.
    /// </summary>
    public (nint, uint) ReceivedCapabilityData
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ReceivedCapabilityData");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ReceivedCapabilityData not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ReceivedCapabilityData);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ReceivedCapabilityData");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ReceivedCapabilityData not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_ReceivedCapabilityDataLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ReceivedCapabilityDataLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_ReceivedCapabilityDataSizes. Its getter builds the length key name by adding
    /// Length to the full setting name, giving FreeRDP_ReceivedCapabilityDataSizesLength.
    /// </summary>
    public (nint, uint) ReceivedCapabilityDataSizes
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ReceivedCapabilityDataSizes");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ReceivedCapabilityDataSizes not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ReceivedCapabilityDataSizes);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ReceivedCapabilityDataSizes");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ReceivedCapabilityDataSizes not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_ReceivedCapabilityDataSizesLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ReceivedCapabilityDataSizesLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_RedirectionGuid. Item2 is handed to the native setter, and the getter reports
    /// the count held under FreeRDP_RedirectionGuidLength.
    /// </summary>
    public (nint, uint) RedirectionGuid
    {
        set
        {
            var key = GetKeyForName("FreeRDP_RedirectionGuid");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionGuid not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RedirectionGuid);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_RedirectionGuid");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionGuid not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_RedirectionGuidLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionGuidLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_RedirectionPassword. On success the event carries only
    /// Settings.FreeRDP_RedirectionPassword, never the pointer or the length.
    /// </summary>
    public (nint, uint) RedirectionPassword
    {
        set
        {
            var key = GetKeyForName("FreeRDP_RedirectionPassword");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionPassword not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RedirectionPassword);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_RedirectionPassword");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionPassword not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_RedirectionPasswordLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionPasswordLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_RedirectionTargetCertificate, with its count read from
    /// FreeRDP_RedirectionTargetCertificateLength.
    /// </summary>
    public (nint, uint) RedirectionTargetCertificate
    {
        set
        {
            var key = GetKeyForName("FreeRDP_RedirectionTargetCertificate");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionTargetCertificate not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RedirectionTargetCertificate);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_RedirectionTargetCertificate");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionTargetCertificate not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_RedirectionTargetCertificateLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionTargetCertificateLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_RedirectionTsvUrl. The getter throws before any native read if either of its
    /// two key names is unknown.
    /// </summary>
    public (nint, uint) RedirectionTsvUrl
    {
        set
        {
            var key = GetKeyForName("FreeRDP_RedirectionTsvUrl");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionTsvUrl not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_RedirectionTsvUrl);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_RedirectionTsvUrl");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionTsvUrl not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_RedirectionTsvUrlLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_RedirectionTsvUrlLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_ServerAutoReconnectCookie with the same key lookup, set and notify steps as
    /// the other tuple properties.
    /// </summary>
    public (nint, uint) ServerAutoReconnectCookie
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ServerAutoReconnectCookie");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerAutoReconnectCookie not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ServerAutoReconnectCookie);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ServerAutoReconnectCookie");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerAutoReconnectCookie not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_ServerAutoReconnectCookieLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerAutoReconnectCookieLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_ServerCertificate. It is a separate setting from RdpServerCertificate above,
    /// with its own key and its own length key.
    /// </summary>
    public (nint, uint) ServerCertificate
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ServerCertificate");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerCertificate not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ServerCertificate);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ServerCertificate");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerCertificate not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_ServerCertificateLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerCertificateLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_ServerLicenseProductIssuers, with its count taken from
    /// FreeRDP_ServerLicenseProductIssuersLength.
    /// </summary>
    public (nint, uint) ServerLicenseProductIssuers
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ServerLicenseProductIssuers");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerLicenseProductIssuers not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ServerLicenseProductIssuers);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ServerLicenseProductIssuers");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerLicenseProductIssuers not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_ServerLicenseProductIssuersLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerLicenseProductIssuersLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_ServerRandom. The setter only checks that the key resolves, and any rule about
    /// the length is left to the native call.
    /// </summary>
    public (nint, uint) ServerRandom
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ServerRandom");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerRandom not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ServerRandom);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ServerRandom");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerRandom not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_ServerRandomLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_ServerRandomLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_StaticChannelArray. Its getter returns the pointer together with the count
    /// under FreeRDP_StaticChannelArrayLength.
    /// </summary>
    public (nint, uint) StaticChannelArray
    {
        set
        {
            var key = GetKeyForName("FreeRDP_StaticChannelArray");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_StaticChannelArray not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_StaticChannelArray);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_StaticChannelArray");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_StaticChannelArray not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_StaticChannelArrayLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_StaticChannelArrayLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_TargetNetAddresses. Reading and writing each fetch the settings block again
    /// from Handle.
    /// </summary>
    public (nint, uint) TargetNetAddresses
    {
        set
        {
            var key = GetKeyForName("FreeRDP_TargetNetAddresses");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_TargetNetAddresses not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_TargetNetAddresses);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_TargetNetAddresses");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_TargetNetAddresses not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_TargetNetAddressesLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_TargetNetAddressesLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Wraps FreeRDP_TargetNetPorts, with the count stored under FreeRDP_TargetNetPortsLength.
    /// </summary>
    public (nint, uint) TargetNetPorts
    {
        set
        {
            var key = GetKeyForName("FreeRDP_TargetNetPorts");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_TargetNetPorts not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_TargetNetPorts);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_TargetNetPorts");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_TargetNetPorts not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_TargetNetPortsLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_TargetNetPortsLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    /// <summary>
    /// Binds the lower-case name as it stands to FreeRDP_instance, and its getter looks up
    /// FreeRDP_instanceLength for the count.
    /// </summary>
    public (nint, uint) instance
    {
        set
        {
            var key = GetKeyForName("FreeRDP_instance");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_instance not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            if (Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, new UIntPtr(value.Item2)))
            {
                this.OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_instance);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_instance");

            if (key.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_instance not found");
            }

            var settings = Ffi.GetSettings(this.Handle);

            var keyLength = GetKeyForName("FreeRDP_instanceLength");

            if (keyLength.ToInt64() < 0)
            {
                throw new Exception($"key FreeRDP_instanceLength not found");
            }

            var length = Ffi.freerdp_settings_get_uint32(settings, keyLength);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }
    }

    // Error-related helpers and constants

    /// <summary>
    /// Same as FreeRDP ERROR_SUCCESS
    /// </summary>
    public static uint ErrorSuccess => 0;

    /// <summary>
    /// Same as FreeRDP ERROR_NONE
    /// </summary>
    public static uint ErrorNone => 0xFFFFFFFF;

    /// <summary>
    /// Same as FreeRDP GetErrorClass
    /// </summary>
    internal static uint GetErrorClass(uint errorCode)
    {
        // Keeps the upper 16 bits of the code. For example, 0x00020005 shifts right to 0x0002 and
        // masks to class 2. ErrorNone, 0xFFFFFFFF, gives class 0xFFFF, and ErrorSuccess gives 0.
        return (errorCode >> 16) & 0xFFFF;
    }

    /// <summary>
    /// Same as FreeRDP GetErrorType
    /// </summary>
    internal static uint GetErrorType(uint errorCode)
    {
        // Keeps the lower 16 bits, the half that GetErrorClass drops. For example, 0x00020005
        // gives type 5, and ErrorNone gives 0xFFFF.
        return errorCode & 0xFFFF;
    }

    /// <summary>
    /// Same as FreeRDP GetLastErrorName
    /// </summary>
    public static string GetLastErrorName(uint code)
    {
        // The native lookup returns a C string pointer for the code. FromCString turns it into a
        // managed string, and the code does not free that pointer.
        var ptr = Ffi.GetLastErrorName(code);
        return ptr.FromCString();
    }

    /// <summary>
    /// Same as FreeRDP GetLastErrorString
    /// </summary>
    public static string GetLastErrorString(uint code)
    {
        // Uses the same pointer-to-string path as GetLastErrorName, calling the native string
        // function for the same code.
        var ptr = Ffi.GetLastErrorString(code);
        return ptr.FromCString();
    }

    /// <summary>
    /// Same as FreeRDP GetLastErrorCategory
    /// </summary>
    public static string GetLastErrorCategory(uint code)
    {
        // Returns the category text for the code through the same native pointer and FromCString
        // conversion.
        var ptr = Ffi.GetLastErrorCategory(code);
        return ptr.FromCString();
    }

    /// <summary>
    /// Same as FreeRDP GetLogonErrorInfoType
    /// </summary>
    public static string GetLogonErrorInfoType(uint type)
    {
        // Takes a logon error type value rather than a full error code, so GetErrorClass and
        // GetErrorType do not apply to it.
        var ptr = Ffi.GetLogonErrorInfoType(type);
        return ptr.FromCString();
    }

    /// <summary>
    /// Same as FreeRDP GetLogonErrorInfoData
    /// </summary>
    public static string GetLogonErrorInfoData(uint data)
    {
        // Takes the logon error data value and converts the native text the same way as
        // GetLogonErrorInfoType.
        var ptr = Ffi.GetLogonErrorInfoData(data);
        return ptr.FromCString();
    }
}
