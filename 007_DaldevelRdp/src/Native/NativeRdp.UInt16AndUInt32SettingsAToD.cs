/*
 * Exposes the settings of the native FreeRDP session behind Handle as typed C# properties, one per
 * settings key. Every accessor resolves its key from a name string at call time and throws if the
 * lookup gives a negative key. It then fetches the settings pointer from Handle and calls the
 * FreeRDP getter or setter that matches the property type: bool, 16-bit unsigned or 32-bit
 * unsigned. Setters raise OnSettingChanged with the matching Settings member only after the native
 * write reports success, so listeners run once the new value is in place. Nothing is cached on the
 * managed side, and every read goes to the native store.
 */
using System;

namespace Daldevel.Rdp.Native;

public partial class NativeRdp : IDisposable
{
    /// <summary>
    /// Boolean setting backed only by the native store through the bool accessor pair, so there is
    /// no managed field to keep in sync with it.
    /// </summary>
    public bool Workarea
    {
        set
        {
            // The name is resolved on every set, not once. This string and the Settings member
            // raised below must name the same key, because nothing in the code ties the two
            // together.
            var key = GetKeyForName("FreeRDP_Workarea");
            // A negative key is treated as "name not found". The check comes before any native
            // access, so a failed lookup throws without writing anything and without raising the
            // event.
            if (key.ToInt64() < 0)
            {
                // This is a plain Exception whose message names the key. A caller that wants to
                // handle it must catch Exception itself, since no narrower type is thrown.
                throw new Exception("key FreeRDP_Workarea not found");
            }

            // Settings are fetched from Handle on each call, so the write lands in whatever
            // settings object the handle refers to at that moment. The bool overload matches the
            // property type.
            var b = NativeRdp.Ffi.freerdp_settings_set_bool(NativeRdp.Ffi.GetSettings(Handle), key, value);
            // Only a reported success announces the change. A false result is dropped silently and
            // nothing is thrown, so the setter alone cannot tell a caller that the value was
            // rejected.
            if (b)
            {
                // With no subscribers, the null-conditional invoke does nothing. No old value is
                // compared, so assigning the value already stored still raises the event when the
                // native call succeeds. Handlers run synchronously on the setter's thread.
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_Workarea);
            }
        }
        get
        {
            // The getter repeats the setter's lookup and throws the same exception, so a missing
            // key fails for reads and writes alike.
            var key = GetKeyForName("FreeRDP_Workarea");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_Workarea not found");
            }

            // The native value is returned as it is, with no range or success check on the managed
            // side.
            return NativeRdp.Ffi.freerdp_settings_get_bool(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// This is the first 16-bit property. ushort maps onto the uint16 accessor pair, so any value
    /// from 0 to 65535 can be assigned without a cast. Apart from the accessor width, the pattern
    /// is the same as Workarea.
    /// </summary>
    public ushort CapsGeneralCompressionLevel
    {
        set
        {
            var key = GetKeyForName("FreeRDP_CapsGeneralCompressionLevel");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CapsGeneralCompressionLevel not found");
            }

            // The uint16 setter is used because the property type is ushort. Pairing this key with
            // an accessor of another width would break the typed access.
            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_CapsGeneralCompressionLevel);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_CapsGeneralCompressionLevel");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CapsGeneralCompressionLevel not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Same shape as CapsGeneralCompressionLevel but bound to its own key and Settings member. For
    /// example, assigning 3 writes 3 through the uint16 setter and, on success, raises the event
    /// with FreeRDP_CapsGeneralCompressionTypes, not with the level key.
    /// </summary>
    public ushort CapsGeneralCompressionTypes
    {
        set
        {
            var key = GetKeyForName("FreeRDP_CapsGeneralCompressionTypes");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CapsGeneralCompressionTypes not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_CapsGeneralCompressionTypes);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_CapsGeneralCompressionTypes");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CapsGeneralCompressionTypes not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Reads are not cached. Two reads in a row make two native calls and can return different
    /// values if other code changed the native setting between them.
    /// </summary>
    public ushort CapsProtocolVersion
    {
        set
        {
            var key = GetKeyForName("FreeRDP_CapsProtocolVersion");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CapsProtocolVersion not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_CapsProtocolVersion);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_CapsProtocolVersion");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CapsProtocolVersion not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// If the native side rejects a set, the previous value stays and no event is raised. A
    /// following read then returns the old value, not the one just assigned.
    /// </summary>
    public ushort CapsRemoteUnshareFlag
    {
        set
        {
            var key = GetKeyForName("FreeRDP_CapsRemoteUnshareFlag");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CapsRemoteUnshareFlag not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_CapsRemoteUnshareFlag);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_CapsRemoteUnshareFlag");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CapsRemoteUnshareFlag not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Listeners receive the sender and FreeRDP_CapsUpdateCapabilityFlag but not the new value, so
    /// a handler that needs the value reads this property again.
    /// </summary>
    public ushort CapsUpdateCapabilityFlag
    {
        set
        {
            var key = GetKeyForName("FreeRDP_CapsUpdateCapabilityFlag");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CapsUpdateCapabilityFlag not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_CapsUpdateCapabilityFlag);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_CapsUpdateCapabilityFlag");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CapsUpdateCapabilityFlag not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Any ushort is forwarded without a managed-side check. For example, 270 reaches the native
    /// setter unchanged, and a later read returns whatever the library actually stored.
    /// </summary>
    public ushort DesktopOrientation
    {
        set
        {
            var key = GetKeyForName("FreeRDP_DesktopOrientation");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DesktopOrientation not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_DesktopOrientation);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_DesktopOrientation");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DesktopOrientation not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Values are replaced whole. To change one bit, read the current value, combine and assign the
    /// result. For example, 0x0001 | 0x0004 gives 0x0005, which is written in a single call and
    /// raises a single event.
    /// </summary>
    public ushort OrderSupportFlags
    {
        set
        {
            var key = GetKeyForName("FreeRDP_OrderSupportFlags");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_OrderSupportFlags not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_OrderSupportFlags);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_OrderSupportFlags");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_OrderSupportFlags not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// This key is separate from OrderSupportFlags. Writing one never raises the event for the
    /// other, and each has its own lookup.
    /// </summary>
    public ushort OrderSupportFlagsEx
    {
        set
        {
            var key = GetKeyForName("FreeRDP_OrderSupportFlagsEx");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_OrderSupportFlagsEx not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_OrderSupportFlagsEx);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_OrderSupportFlagsEx");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_OrderSupportFlagsEx not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// ushort covers every value from 0 to 65535, so a number such as 3128 is stored exactly as
    /// given. Zero is passed through like any other value, because the managed side does not
    /// validate it.
    /// </summary>
    public ushort ProxyPort
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ProxyPort");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ProxyPort not found");
            }

            // The native store is written before anything is announced, so a handler reacting to
            // FreeRDP_ProxyPort already reads the new number from the getter.
            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ProxyPort);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ProxyPort");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ProxyPort not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Each accessor fetches the settings from Handle afresh. This property therefore always
    /// reflects the session the handle currently points at, not a snapshot taken when it was first
    /// used.
    /// </summary>
    public ushort SupportedColorDepths
    {
        set
        {
            var key = GetKeyForName("FreeRDP_SupportedColorDepths");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportedColorDepths not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_SupportedColorDepths);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_SupportedColorDepths");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportedColorDepths not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// The two version bounds are written independently. Setting both takes two native writes and
    /// produces two notifications, one per key, in the order the caller assigns them.
    /// </summary>
    public ushort TLSMaxVersion
    {
        set
        {
            var key = GetKeyForName("FreeRDP_TLSMaxVersion");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TLSMaxVersion not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_TLSMaxVersion);
            }
        }
        // The getter returns the native uint16 unchanged. For example, a stored 771 reads back as
        // 771.
        get
        {
            var key = GetKeyForName("FreeRDP_TLSMaxVersion");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TLSMaxVersion not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// This is the counterpart of TLSMaxVersion with its own key and Settings member. Assigning it
    /// never raises the event for the maximum.
    /// </summary>
    public ushort TLSMinVersion
    {
        set
        {
            var key = GetKeyForName("FreeRDP_TLSMinVersion");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TLSMinVersion not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_TLSMinVersion);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_TLSMinVersion");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TLSMinVersion not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// ushort limits the value to 0..65535. A larger int must be cast by the caller, and an
    /// unchecked cast such as (ushort)70000 wraps to 4464 before this setter ever sees it.
    /// </summary>
    public ushort TextANSICodePage
    {
        set
        {
            var key = GetKeyForName("FreeRDP_TextANSICodePage");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TextANSICodePage not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint16(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_TextANSICodePage);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_TextANSICodePage");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TextANSICodePage not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint16(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// From here on the properties are 32-bit. uint maps onto the uint32 accessor pair and covers 0
    /// to 4294967295, so values above 65535, such as 70000, pass through unchanged.
    /// </summary>
    public uint AcceptedCertLength
    {
        set
        {
            var key = GetKeyForName("FreeRDP_AcceptedCertLength");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_AcceptedCertLength not found");
            }

            // The uint32 setter matches the uint property type. As with the 16-bit setters, a
            // false result suppresses the event and throws nothing.
            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_AcceptedCertLength);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_AcceptedCertLength");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_AcceptedCertLength not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// There is no managed-side validation. Every uint is forwarded to the native setter, and only
    /// that call decides whether the value is stored and the event raised.
    /// </summary>
    public uint AuthenticationLevel
    {
        set
        {
            var key = GetKeyForName("FreeRDP_AuthenticationLevel");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_AuthenticationLevel not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_AuthenticationLevel);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_AuthenticationLevel");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_AuthenticationLevel not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Zero is an ordinary write here. If freerdp_settings_set_uint32 returns true, the event fires
    /// with FreeRDP_AutoReconnectMaxRetries, just as it does for any non-zero value.
    /// </summary>
    public uint AutoReconnectMaxRetries
    {
        set
        {
            var key = GetKeyForName("FreeRDP_AutoReconnectMaxRetries");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_AutoReconnectMaxRetries not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_AutoReconnectMaxRetries);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_AutoReconnectMaxRetries");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_AutoReconnectMaxRetries not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Reads and writes each do their own key lookup. Code that sets this property inside a loop
    /// repeats the name resolution on every iteration.
    /// </summary>
    public uint BitmapCacheV2NumCells
    {
        set
        {
            var key = GetKeyForName("FreeRDP_BitmapCacheV2NumCells");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BitmapCacheV2NumCells not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_BitmapCacheV2NumCells);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_BitmapCacheV2NumCells");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BitmapCacheV2NumCells not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Two consecutive assignments of different values, for example 1 then 2, make two native
    /// writes and raise two events. Handlers that read the property during the first event already
    /// see 1.
    /// </summary>
    public uint BitmapCacheV3CodecId
    {
        set
        {
            var key = GetKeyForName("FreeRDP_BitmapCacheV3CodecId");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BitmapCacheV3CodecId not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_BitmapCacheV3CodecId);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_BitmapCacheV3CodecId");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BitmapCacheV3CodecId not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// The value goes through the uint32 pair even when small. A caller holding an int, such as 2,
    /// needs a cast or a non-negative constant, because C# converts int to uint implicitly only for
    /// constants.
    /// </summary>
    public uint BitmapCacheVersion
    {
        set
        {
            var key = GetKeyForName("FreeRDP_BitmapCacheVersion");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BitmapCacheVersion not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_BitmapCacheVersion);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_BitmapCacheVersion");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BitmapCacheVersion not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// This key has its own name string and Settings member. Renaming one without the other would
    /// raise the event for a different setting than the one written.
    /// </summary>
    public uint BrushSupportLevel
    {
        set
        {
            var key = GetKeyForName("FreeRDP_BrushSupportLevel");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BrushSupportLevel not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_BrushSupportLevel);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_BrushSupportLevel");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BrushSupportLevel not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Written independently of ChannelDefArraySize, with no check that ties the two together.
    /// Setting both raises two events, one per key, in assignment order.
    /// </summary>
    public uint ChannelCount
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ChannelCount");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ChannelCount not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ChannelCount);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ChannelCount");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ChannelCount not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Like the other setters, this only changes the number stored under its key. A handler
    /// receiving FreeRDP_ChannelDefArraySize reads the new value back through this getter.
    /// </summary>
    public uint ChannelDefArraySize
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ChannelDefArraySize");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ChannelDefArraySize not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ChannelDefArraySize);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ChannelDefArraySize");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ChannelDefArraySize not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// uint allows the full 32-bit range. For example, 4294967295 is written as given, and the
    /// getter returns the same number if the native write succeeded.
    /// </summary>
    public uint ClientBuild
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ClientBuild");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientBuild not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ClientBuild);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ClientBuild");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientBuild not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// The lookup failure path is identical for get and set. If "FreeRDP_ClientRandomLength" does
    /// not resolve, reading throws just as writing does.
    /// </summary>
    public uint ClientRandomLength
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ClientRandomLength");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientRandomLength not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ClientRandomLength);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ClientRandomLength");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientRandomLength not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Each access goes to the native store through Handle, so the value read here is whatever the
    /// session holds at that moment, including changes made from native code.
    /// </summary>
    public uint ClientSessionId
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ClientSessionId");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientSessionId not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ClientSessionId);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ClientSessionId");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientSessionId not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Values are replaced whole. Adding a feature bit means reading the current mask, OR-ing in
    /// the bit and assigning the result. For example, 0x2 | 0x8 = 0xA is written in one call.
    /// </summary>
    public uint ClipboardFeatureMask
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ClipboardFeatureMask");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClipboardFeatureMask not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ClipboardFeatureMask);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ClipboardFeatureMask");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClipboardFeatureMask not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// This key is distinct from ClipboardFeatureMask. Assigning one raises only its own Settings
    /// member.
    /// </summary>
    public uint ClusterInfoFlags
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ClusterInfoFlags");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClusterInfoFlags not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ClusterInfoFlags);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ClusterInfoFlags");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClusterInfoFlags not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// The number is forwarded without checking. For example, assigning 24 writes 24, and on
    /// success the event carries FreeRDP_ColorDepth. Whether the library accepts a given depth is
    /// decided natively.
    /// </summary>
    public uint ColorDepth
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ColorDepth");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ColorDepth not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ColorDepth);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ColorDepth");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ColorDepth not found");
            }

            // The getter performs the lookup and then returns the raw uint32 from the native
            // settings.
            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Assigning a value equal to the current one still calls the native setter and, on success,
    /// raises the event again, because the setter does not read the old value first.
    /// </summary>
    public uint ColorPointerCacheSize
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ColorPointerCacheSize");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ColorPointerCacheSize not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ColorPointerCacheSize);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ColorPointerCacheSize");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ColorPointerCacheSize not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Like every setter in this class, the event is raised only after the native call returns
    /// true, so subscribers never see an announcement for a value that was not stored.
    /// </summary>
    public uint CompDeskSupportLevel
    {
        set
        {
            var key = GetKeyForName("FreeRDP_CompDeskSupportLevel");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CompDeskSupportLevel not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_CompDeskSupportLevel);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_CompDeskSupportLevel");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CompDeskSupportLevel not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// This key differs from CapsGeneralCompressionLevel in both key and width (uint32 against
    /// uint16). Writing one leaves the other untouched and raises only its own event.
    /// </summary>
    public uint CompressionLevel
    {
        set
        {
            var key = GetKeyForName("FreeRDP_CompressionLevel");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CompressionLevel not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_CompressionLevel);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_CompressionLevel");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CompressionLevel not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Selecting a value here is a single native write. Nothing on the managed side adjusts other
    /// properties in response, and any such coupling would come from handlers of the event.
    /// </summary>
    public uint ConnectionType
    {
        set
        {
            var key = GetKeyForName("FreeRDP_ConnectionType");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ConnectionType not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ConnectionType);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_ConnectionType");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ConnectionType not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// A uint can hold 0..4294967295. For example, assigning 255 writes exactly 255, and the getter
    /// returns it unchanged.
    /// </summary>
    public uint CookieMaxLength
    {
        set
        {
            var key = GetKeyForName("FreeRDP_CookieMaxLength");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CookieMaxLength not found");
            }

            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_CookieMaxLength);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_CookieMaxLength");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_CookieMaxLength not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// Written independently of any width or physical-size property. Setting a full geometry
    /// therefore takes several assignments and raises one event per key that succeeds.
    /// </summary>
    public uint DesktopHeight
    {
        set
        {
            var key = GetKeyForName("FreeRDP_DesktopHeight");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DesktopHeight not found");
            }

            // If this write fails, the height stays at its previous value while other size
            // properties already assigned keep their new values, because each key is written on
            // its own.
            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_DesktopHeight);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_DesktopHeight");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DesktopHeight not found");
            }

            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }

    /// <summary>
    /// This key is separate from DesktopHeight. Assigning one raises only its own Settings member,
    /// and listeners that need both must read both properties.
    /// </summary>
    public uint DesktopPhysicalHeight
    {
        set
        {
            var key = GetKeyForName("FreeRDP_DesktopPhysicalHeight");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DesktopPhysicalHeight not found");
            }

            // The uint32 setter is used to match the uint type. Its boolean result alone decides
            // whether the change is announced.
            var b = NativeRdp.Ffi.freerdp_settings_set_uint32(NativeRdp.Ffi.GetSettings(Handle), key, value);
            if (b)
            {
                // Raised synchronously, so this setter returns only after every handler has run.
                // An exception thrown by a handler propagates out of the assignment after the
                // native value is already stored.
                OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_DesktopPhysicalHeight);
            }
        }
        get
        {
            var key = GetKeyForName("FreeRDP_DesktopPhysicalHeight");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DesktopPhysicalHeight not found");
            }

            // The returned value comes straight from the native settings, with no conversion
            // beyond the uint32 return type.
            return NativeRdp.Ffi.freerdp_settings_get_uint32(NativeRdp.Ffi.GetSettings(Handle), key);
        }
    }
}
