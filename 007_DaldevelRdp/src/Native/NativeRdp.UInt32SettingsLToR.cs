/*
 * Exposes a run of unsigned 32-bit connection settings from the native FreeRDP settings store as
 * read/write properties on the client wrapper, all built on one pattern. Each accessor turns a
 * Settings member's name into a string with nameof, asks GetKeyForName for the native key, and
 * throws if the key is negative. The getter then reads through freerdp_settings_get_uint32 on the
 * settings that Ffi.GetSettings returns for Handle. The setter writes through
 * freerdp_settings_set_uint32 and raises OnSettingChanged with the Settings member, but only when
 * that call reports success. No value is cached in managed code, so every access is a fresh key
 * lookup plus a native call.
 */
using System;


namespace Daldevel.Rdp.Native
{
    /// <summary>
    /// Client for the RDP protocol. High-level wrapper around ffi module
    /// </summary>
    public partial class NativeRdp : IDisposable
    {

        // region Properties
        public uint LoadBalanceInfoLength
        {
            // Reads the live value each time, so a change made in the native store between two
            // reads shows up on the second read.
            get
            {
                // nameof turns the enum member into the literal string
                // FreeRDP_LoadBalanceInfoLength at compile time. The lookup string, the exception
                // text and the event argument below therefore all follow the same member if it is
                // renamed.
                var key = GetKeyForName(nameof(Settings.FreeRDP_LoadBalanceInfoLength));
                // A negative key means the name was not found. The test runs before the settings
                // are fetched, so an unknown name never reaches the native getter.
                if (key.ToInt64() < 0)
                {
                    // This is thrown as a plain System.Exception, so callers cannot catch it by a
                    // narrower type. The message reads "key FreeRDP_LoadBalanceInfoLength not
                    // found".
                    throw new Exception("key " + nameof(Settings.FreeRDP_LoadBalanceInfoLength) + " not found");
                }
                // The settings are fetched from Handle on every call rather than held, so the
                // property acts on whatever Ffi.GetSettings returns at that moment. The native
                // result is returned with no conversion.
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            // The setter passes the value through unchanged. Any uint from 0 to 4294967295 reaches
            // the native store, and the wrapper does no range check of its own.
            set
            {
                // The key is looked up again instead of being shared with the getter, so a read
                // followed by a write costs two name lookups.
                var key = GetKeyForName(nameof(Settings.FreeRDP_LoadBalanceInfoLength));
                if (key.ToInt64() < 0)
                {
                    // Throwing here means the native store is never touched and no change event
                    // fires for an unknown key.
                    throw new Exception("key " + nameof(Settings.FreeRDP_LoadBalanceInfoLength) + " not found");
                }
                // The event fires only when the native setter returns true. A false result is
                // swallowed with no exception and no event, so a caller that must know the write
                // held has to read the property back. Old and new values are not compared, so
                // writing the current value again still raises the event when the store accepts
                // it. Handlers receive the Settings member, not the value.
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_LoadBalanceInfoLength); }
            }
        }
        /// <summary>
        /// Mirrors FreeRDP_MonitorAttributeFlags as a raw uint, and the wrapper gives no meaning to
        /// individual bits. Setting a bit is a read followed by a write: if the getter returns 1
        /// and the caller assigns value | 2, the setter stores 3 and one event fires, for the write
        /// only.
        /// </summary>
        public uint MonitorAttributeFlags
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MonitorAttributeFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MonitorAttributeFlags) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MonitorAttributeFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MonitorAttributeFlags) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_MonitorAttributeFlags); }
            }
        }
        /// <summary>
        /// Backed by FreeRDP_MonitorCount, this property only stores the number and does not
        /// create, resize or check any monitor list. Keeping it in step with MonitorDefArraySize or
        /// NumMonitorIds is up to the caller.
        /// </summary>
        public uint MonitorCount
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MonitorCount));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MonitorCount) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MonitorCount));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MonitorCount) + " not found");
                }
                // When several related counts are written one after another, each successful write
                // fires its own event. A handler may therefore run while only some of them have
                // been updated.
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_MonitorCount); }
            }
        }
        /// <summary>
        /// Exposes FreeRDP_MonitorDefArraySize as a plain number. A write here touches only this
        /// one entry and nothing else reachable from this code.
        /// </summary>
        public uint MonitorDefArraySize
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MonitorDefArraySize));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MonitorDefArraySize) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MonitorDefArraySize));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MonitorDefArraySize) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_MonitorDefArraySize); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_MonitorFlags, where reading gives the whole word and writing replaces the
        /// whole word. Clearing one bit means storing current &amp; ~bit; for example, 7 &amp; ~2
        /// gives 5.
        /// </summary>
        public uint MonitorFlags
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MonitorFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MonitorFlags) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MonitorFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MonitorFlags) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_MonitorFlags); }
            }
        }
        /// <summary>
        /// Wraps FreeRDP_MultifragMaxRequestSize. Because the type is uint, a negative size cannot
        /// be assigned without an explicit cast, and an unchecked (uint)(-1) arrives here as
        /// 4294967295 and is passed on as is.
        /// </summary>
        public uint MultifragMaxRequestSize
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MultifragMaxRequestSize));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MultifragMaxRequestSize) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MultifragMaxRequestSize));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MultifragMaxRequestSize) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_MultifragMaxRequestSize); }
            }
        }
        /// <summary>
        /// Wraps FreeRDP_MultitransportFlags with the same sequence as the others: look up the key,
        /// throw if it is negative, then read or write natively.
        /// </summary>
        public uint MultitransportFlags
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MultitransportFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MultitransportFlags) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_MultitransportFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_MultitransportFlags) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_MultitransportFlags); }
            }
        }
        /// <summary>
        /// Backed by FreeRDP_NSCodecColorLossLevel, the wrapper accepts any uint without clamping.
        /// Whether a given level is valid is visible here only through the native setter's true or
        /// false result.
        /// </summary>
        public uint NSCodecColorLossLevel
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_NSCodecColorLossLevel));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_NSCodecColorLossLevel) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_NSCodecColorLossLevel));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_NSCodecColorLossLevel) + " not found");
                }
                // A false result produces neither an exception nor an event. Reading back after
                // assigning is the only way this code offers to detect a rejected level.
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_NSCodecColorLossLevel); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_NSCodecId as the stored uint32 alone; nothing here ties it to any codec
        /// object.
        /// </summary>
        public uint NSCodecId
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_NSCodecId));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_NSCodecId) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_NSCodecId));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_NSCodecId) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_NSCodecId); }
            }
        }
        /// <summary>
        /// Exposes FreeRDP_NegotiationFlags as one uint. Like every setter here, it raises
        /// OnSettingChanged after a successful write even when the new word equals the old one, so
        /// handlers should tolerate repeats.
        /// </summary>
        public uint NegotiationFlags
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_NegotiationFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_NegotiationFlags) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_NegotiationFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_NegotiationFlags) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_NegotiationFlags); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_NumMonitorIds, a separate entry from MonitorCount. The wrapper links
        /// neither to the other, so each must be set on its own.
        /// </summary>
        public uint NumMonitorIds
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_NumMonitorIds));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_NumMonitorIds) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_NumMonitorIds));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_NumMonitorIds) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_NumMonitorIds); }
            }
        }
        /// <summary>
        /// Backed by FreeRDP_OffscreenCacheEntries. Setting it and OffscreenCacheSize are two
        /// independent native writes with two events, in whatever order the caller performs them.
        /// </summary>
        public uint OffscreenCacheEntries
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_OffscreenCacheEntries));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_OffscreenCacheEntries) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_OffscreenCacheEntries));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_OffscreenCacheEntries) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_OffscreenCacheEntries); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_OffscreenCacheSize as a raw uint with no unit conversion in managed code:
        /// the caller's number is the number stored.
        /// </summary>
        public uint OffscreenCacheSize
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_OffscreenCacheSize));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_OffscreenCacheSize) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_OffscreenCacheSize));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_OffscreenCacheSize) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_OffscreenCacheSize); }
            }
        }
        /// <summary>
        /// Exposes FreeRDP_OffscreenSupportLevel. A failed key lookup in either accessor throws
        /// before the native store is reached, so a missing key never yields a default such as 0.
        /// </summary>
        public uint OffscreenSupportLevel
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_OffscreenSupportLevel));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_OffscreenSupportLevel) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_OffscreenSupportLevel));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_OffscreenSupportLevel) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_OffscreenSupportLevel); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_OsMajorType. The getter and setter each look up the key separately, so an
        /// unknown key fails on read and on write alike.
        /// </summary>
        public uint OsMajorType
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_OsMajorType));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_OsMajorType) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_OsMajorType));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_OsMajorType) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_OsMajorType); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_OsMinorType, which is written independently of OsMajorType. Assigning both
        /// fires two events, one per member.
        /// </summary>
        public uint OsMinorType
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_OsMinorType));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_OsMinorType) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_OsMinorType));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_OsMinorType) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_OsMinorType); }
            }
        }
        /// <summary>
        /// Exposes FreeRDP_Password51Length. This property reads and writes only that uint32 entry
        /// and touches no other setting.
        /// </summary>
        public uint Password51Length
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_Password51Length));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_Password51Length) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_Password51Length));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_Password51Length) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_Password51Length); }
            }
        }
        /// <summary>
        /// Wraps FreeRDP_PduSource. The exception message names the Settings member, for example
        /// "key FreeRDP_PduSource not found", which tells which lookup failed.
        /// </summary>
        public uint PduSource
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_PduSource));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_PduSource) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_PduSource));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_PduSource) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_PduSource); }
            }
        }
        /// <summary>
        /// Backed by FreeRDP_PercentScreen. The wrapper sets no upper bound, so 150 is handed to
        /// the native setter unchanged, and only that setter's result decides whether the event
        /// fires.
        /// </summary>
        public uint PercentScreen
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_PercentScreen));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_PercentScreen) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_PercentScreen));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_PercentScreen) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_PercentScreen); }
            }
        }
        /// <summary>
        /// Exposes FreeRDP_PerformanceFlags as a whole word. From a current value of 0, assigning
        /// 0x1 | 0x4 stores 5 in one write and raises one event, whereas two separate assignments
        /// raise two events.
        /// </summary>
        public uint PerformanceFlags
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_PerformanceFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_PerformanceFlags) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_PerformanceFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_PerformanceFlags) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_PerformanceFlags); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_PointerCacheSize. Since Ffi.GetSettings(Handle) is evaluated on each
        /// access, the value belongs to whichever settings the handle points at when the accessor
        /// runs.
        /// </summary>
        public uint PointerCacheSize
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_PointerCacheSize));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_PointerCacheSize) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_PointerCacheSize));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_PointerCacheSize) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_PointerCacheSize); }
            }
        }
        /// <summary>
        /// Wraps FreeRDP_PreconnectionId and accepts the full uint range. 0 is written like any
        /// other value, since the setter has no special case for it.
        /// </summary>
        public uint PreconnectionId
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_PreconnectionId));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_PreconnectionId) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_PreconnectionId));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_PreconnectionId) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_PreconnectionId); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_ProxyType as a bare number with no managed enum, so callers pass the raw
        /// value directly.
        /// </summary>
        public uint ProxyType
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_ProxyType));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_ProxyType) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_ProxyType));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_ProxyType) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_ProxyType); }
            }
        }
        /// <summary>
        /// Backed by FreeRDP_RdpVersion. Reading returns the stored uint directly, and writing goes
        /// through the same success-gated event as every other property here.
        /// </summary>
        public uint RdpVersion
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RdpVersion));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RdpVersion) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RdpVersion));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RdpVersion) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RdpVersion); }
            }
        }
        /// <summary>
        /// Exposes FreeRDP_ReceivedCapabilitiesSize for both reading and writing. The managed side
        /// draws no line between entries a caller should set and entries it should only read, so
        /// both accessors exist for each one.
        /// </summary>
        public uint ReceivedCapabilitiesSize
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_ReceivedCapabilitiesSize));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_ReceivedCapabilitiesSize) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_ReceivedCapabilitiesSize));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_ReceivedCapabilitiesSize) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_ReceivedCapabilitiesSize); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_RedirectedSessionId. Handlers of OnSettingChanged get
        /// Settings.FreeRDP_RedirectedSessionId as the argument and must read this property to see
        /// the new id.
        /// </summary>
        public uint RedirectedSessionId
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectedSessionId));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectedSessionId) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectedSessionId));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectedSessionId) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectedSessionId); }
            }
        }
        /// <summary>
        /// Wraps FreeRDP_RedirectionAcceptedCertLength. Like the other length properties, it
        /// exposes only the stored count and reaches no other setting.
        /// </summary>
        public uint RedirectionAcceptedCertLength
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionAcceptedCertLength));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionAcceptedCertLength) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionAcceptedCertLength));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionAcceptedCertLength) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectionAcceptedCertLength); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_RedirectionFlags as one 32-bit word. Each test such as (RedirectionFlags
        /// &amp; mask) != 0 costs a key lookup and a native read, so code checking several bits can
        /// read the value once into a local.
        /// </summary>
        public uint RedirectionFlags
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionFlags) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionFlags));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionFlags) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectionFlags); }
            }
        }
        /// <summary>
        /// Exposes FreeRDP_RedirectionGuidLength as a plain count, using the same lookup-then-call
        /// steps as the rest.
        /// </summary>
        public uint RedirectionGuidLength
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionGuidLength));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionGuidLength) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionGuidLength));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionGuidLength) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectionGuidLength); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_RedirectionPasswordLength and reads or writes only that number. A false
        /// return from the native setter leaves no trace except the missing event.
        /// </summary>
        public uint RedirectionPasswordLength
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionPasswordLength));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionPasswordLength) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionPasswordLength));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionPasswordLength) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectionPasswordLength); }
            }
        }
        /// <summary>
        /// Backed by FreeRDP_RedirectionPreferType. The stored value is whatever uint the caller
        /// assigns, with no managed validation in between.
        /// </summary>
        public uint RedirectionPreferType
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionPreferType));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionPreferType) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionPreferType));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionPreferType) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectionPreferType); }
            }
        }
        /// <summary>
        /// Wraps FreeRDP_RedirectionTsvUrlLength. The same Settings member goes to nameof and to
        /// the event, so the key looked up and the member reported to handlers always match.
        /// </summary>
        public uint RedirectionTsvUrlLength
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionTsvUrlLength));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionTsvUrlLength) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RedirectionTsvUrlLength));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RedirectionTsvUrlLength) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RedirectionTsvUrlLength); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_RemoteAppNumIconCacheEntries, a separate entry from RemoteAppNumIconCaches.
        /// Each successful write raises its own event with its own Settings member.
        /// </summary>
        public uint RemoteAppNumIconCacheEntries
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RemoteAppNumIconCacheEntries));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RemoteAppNumIconCacheEntries) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RemoteAppNumIconCacheEntries));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RemoteAppNumIconCacheEntries) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteAppNumIconCacheEntries); }
            }
        }
        /// <summary>
        /// Exposes FreeRDP_RemoteAppNumIconCaches as a raw uint. The wrapper neither combines it
        /// with the entry count nor checks the two against each other.
        /// </summary>
        public uint RemoteAppNumIconCaches
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RemoteAppNumIconCaches));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RemoteAppNumIconCaches) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RemoteAppNumIconCaches));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RemoteAppNumIconCaches) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteAppNumIconCaches); }
            }
        }
        /// <summary>
        /// Backed by FreeRDP_RemoteApplicationExpandCmdLine and handled through the uint32
        /// accessors like the rest. Any uint value is passed on unchanged.
        /// </summary>
        public uint RemoteApplicationExpandCmdLine
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RemoteApplicationExpandCmdLine));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RemoteApplicationExpandCmdLine) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RemoteApplicationExpandCmdLine));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RemoteApplicationExpandCmdLine) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteApplicationExpandCmdLine); }
            }
        }
        /// <summary>
        /// Maps FreeRDP_RemoteApplicationExpandWorkingDir. A new uint32 property written in this
        /// style must name one Settings member in the lookup, the message and the event, as every
        /// accessor here does.
        /// </summary>
        public uint RemoteApplicationExpandWorkingDir
        {
            get
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RemoteApplicationExpandWorkingDir));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RemoteApplicationExpandWorkingDir) + " not found");
                }
                return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
            }
            set
            {
                var key = GetKeyForName(nameof(Settings.FreeRDP_RemoteApplicationExpandWorkingDir));
                if (key.ToInt64() < 0)
                {
                    throw new Exception("key " + nameof(Settings.FreeRDP_RemoteApplicationExpandWorkingDir) + " not found");
                }
                if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
                { OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteApplicationExpandWorkingDir); }
            }
        }
        // end region
    }
}
