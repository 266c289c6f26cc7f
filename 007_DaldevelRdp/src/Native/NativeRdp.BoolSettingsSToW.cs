/*
 * Exposes on/off options of the native session settings as bool properties, with no managed copy
 * of any flag, so every access goes to native memory. Each getter and setter turns its Settings
 * member name into a native key through GetKeyForName and rejects a negative key with an Exception
 * before touching native state. It then fetches the settings pointer from Handle through
 * Ffi.GetSettings and reads or writes the one key with the Ffi bool calls. Only a setter whose
 * native write returns true raises OnSettingChanged with the matching Settings member; getters
 * never raise it. All properties share Handle and that one event.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Daldevel.Rdp.Native;

public partial class NativeRdp : IDisposable
{
    /// <summary>
    /// Each accessor resolves the key again on every access and keeps nothing between calls, so a
    /// read costs one name lookup plus one native call.
    /// </summary>
    public bool SupportDynamicChannels
    {
        get
        {
            // nameof gives the bare member name "FreeRDP_SupportDynamicChannels", without the
            // "Settings." prefix, so the lookup string always matches the enum member and follows
            // it through a rename.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportDynamicChannels));
            // Any negative key counts as not found: a lookup result of -1 widens through ToInt64
            // to -1 and throws, while 0 passes the test and is used as a real key.
            if (key.ToInt64() < 0)
            {
                // Failing loudly keeps an unknown option from reading as a plain false that could
                // pass for the real setting.
                throw new Exception("key FreeRDP_SupportDynamicChannels not found");
            }
            
            // The settings pointer is fetched from Handle on each call instead of being held, so
            // the getter reports whatever the native settings hold at that moment.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            // The setter does its own lookup rather than sharing the getter's, so an unknown key
            // fails a write just as it fails a read.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportDynamicChannels));
            if (key.ToInt64() < 0)
            {
                // This throw comes before any native call, so a failed lookup leaves the native
                // settings as they were and no listener hears anything.
                throw new Exception("key FreeRDP_SupportDynamicChannels not found");
            }
            
            // The bool returned by the native setter is the only input to the notification
            // decision; a false result raises no exception, so the assignment looks the same to
            // the caller either way.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            // Raised after the native write, so a handler that reads SupportDynamicChannels gets
            // the value just written; the null-conditional skips the call when no handler is
            // attached.
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportDynamicChannels);
        }
    }

    /// <summary>
    /// Follows the same lookup, sign check, native call and notify order as SupportDynamicChannels,
    /// bound to the FreeRDP_SupportDynamicTimeZone key.
    /// </summary>
    public bool SupportDynamicTimeZone
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportDynamicTimeZone));
            // Only the sign is tested; no upper bound is checked here, so any key of 0 or more
            // goes straight to the native call.
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportDynamicTimeZone not found");
            }
            
            // Two reads can return different values with no event in between, since only setters
            // in this class raise OnSettingChanged and the value lives in native memory.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportDynamicTimeZone));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportDynamicTimeZone not found");
            }
            
            // Example: assigning true passes this key and true to the native setter; if that
            // returns true, listeners get Settings.FreeRDP_SupportDynamicTimeZone, otherwise they
            // get nothing.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            // The event argument is the enum member itself rather than a string, so one handler
            // can switch on it to tell which of the many flags moved.
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportDynamicTimeZone);
        }
    }

    public bool SupportEchoChannel
    {
        get
        {
            // The lookup runs before Ffi.GetSettings, so a missing key is reported before Handle
            // is used at all.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportEchoChannel));
            if (key.ToInt64() < 0)
            {
                // Every property throws the same plain Exception type, so the message text naming
                // the key is the only way a caller can tell which option failed.
                throw new Exception("key FreeRDP_SupportEchoChannel not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportEchoChannel));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportEchoChannel not found");
            }
            
            // value flows unchanged to the native call; no comparison with the current value is
            // made here, so whether a same-value write notifies depends only on the native return.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            // Handlers run synchronously on the thread doing the assignment, before the setter
            // returns to its caller.
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportEchoChannel);
        }
    }

    /// <summary>
    /// V1 and V2 of the edge action are separate keys with separate properties; setting one here
    /// does not touch the other.
    /// </summary>
    public bool SupportEdgeActionV1
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportEdgeActionV1));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportEdgeActionV1 not found");
            }
            
            // Handle is read at call time, so the getter addresses whatever native instance this
            // object holds when the property is read.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportEdgeActionV1));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportEdgeActionV1 not found");
            }
            
            // A handler that throws propagates out of this setter after the native write has
            // already happened, so the new value stays written.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportEdgeActionV1);
        }
    }

    /// <summary>
    /// Counterpart to SupportEdgeActionV1 with its own key and its own notification member.
    /// </summary>
    public bool SupportEdgeActionV2
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportEdgeActionV2));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportEdgeActionV2 not found");
            }
            
            // Returns the native bool as is; the managed side has no default or fallback value.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportEdgeActionV2));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportEdgeActionV2 not found");
            }
            
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            // Notifies with FreeRDP_SupportEdgeActionV2, the same member used for the key lookup,
            // so listeners always see the member that was written.
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportEdgeActionV2);
        }
    }

    public bool SupportErrorInfoPdu
    {
        get
        {
            // The key is a native-sized integer, and it is only ever used as an argument to the
            // Ffi calls, never interpreted here.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportErrorInfoPdu));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportErrorInfoPdu not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportErrorInfoPdu));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportErrorInfoPdu not found");
            }
            
            // The native call receives the settings pointer, the key and the value in that order;
            // the pointer is fetched again here rather than reused from an earlier read.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportErrorInfoPdu);
        }
    }

    public bool SupportGeometryTracking
    {
        get
        {
            // Neither accessor has a fallback path, so when this lookup fails both reads and
            // writes of SupportGeometryTracking throw.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportGeometryTracking));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportGeometryTracking not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportGeometryTracking));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportGeometryTracking not found");
            }
            
            // Listeners learn of writes only through this return value; reading the property
            // afterwards is the way to confirm what the native settings now hold.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportGeometryTracking);
        }
    }

    public bool SupportGraphicsPipeline
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportGraphicsPipeline));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportGraphicsPipeline not found");
            }
            
            // No lock is taken here around the pointer fetch and the native read.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportGraphicsPipeline));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportGraphicsPipeline not found");
            }
            
            // Example: with no subscribers, setting SupportGraphicsPipeline to false still
            // performs the native write; only the notification is skipped.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportGraphicsPipeline);
        }
    }

    public bool SupportHeartbeatPdu
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportHeartbeatPdu));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportHeartbeatPdu not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportHeartbeatPdu));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportHeartbeatPdu not found");
            }
            
            // changed is local to this call; the class keeps no record of past writes, so repeated
            // assignments each reach the native setter.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportHeartbeatPdu);
        }
    }

    public bool SupportMonitorLayoutPdu
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportMonitorLayoutPdu));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportMonitorLayoutPdu not found");
            }
            
            // Like every getter here it ends with the pointer from Handle and a native bool read
            // for this one key, with no event.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportMonitorLayoutPdu));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportMonitorLayoutPdu not found");
            }
            
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            // The string given to the lookup and the enum member sent to listeners name the same
            // member, so they cannot drift apart under a rename.
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportMonitorLayoutPdu);
        }
    }

    public bool SupportMultitransport
    {
        get
        {
            // nameof is evaluated at compile time, so renaming the enum member changes this lookup
            // string with no runtime cost.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportMultitransport));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportMultitransport not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportMultitransport));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportMultitransport not found");
            }
            
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportMultitransport);
        }
    }

    public bool SupportSSHAgentChannel
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportSSHAgentChannel));
            if (key.ToInt64() < 0)
            {
                // The exception text is a literal, not built with nameof, so it stays fixed even
                // if the enum member is renamed.
                throw new Exception("key FreeRDP_SupportSSHAgentChannel not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportSSHAgentChannel));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportSSHAgentChannel not found");
            }
            
            // A true return here is what turns the assignment into a notification; the value
            // itself is not sent with the event, so handlers read the property back.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportSSHAgentChannel);
        }
    }

    public bool SupportSkipChannelJoin
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportSkipChannelJoin));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportSkipChannelJoin not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportSkipChannelJoin));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportSkipChannelJoin not found");
            }
            
            // Order inside the setter is lookup, sign check, native write, then event; moving the
            // event before the write would let handlers read the old value.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportSkipChannelJoin);
        }
    }

    public bool SupportStatusInfoPdu
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportStatusInfoPdu));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportStatusInfoPdu not found");
            }
            
            // Each read calls Ffi.GetSettings again, so reading many flags in a row repeats that
            // fetch once per flag.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportStatusInfoPdu));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportStatusInfoPdu not found");
            }
            
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            // The sender passed is this NativeRdp, so one handler attached to several instances
            // can tell them apart.
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportStatusInfoPdu);
        }
    }

    public bool SupportVideoOptimized
    {
        get
        {
            // Lookup string is "FreeRDP_SupportVideoOptimized", taken from the Settings member by
            // nameof.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportVideoOptimized));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportVideoOptimized not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SupportVideoOptimized));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SupportVideoOptimized not found");
            }
            
            // The native write happens even when value equals what the getter would return; no
            // short-circuit exists on the managed side.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SupportVideoOptimized);
        }
    }

    public bool SuppressOutput
    {
        get
        {
            // A lookup that returns a negative key throws here, before any native read is
            // attempted.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SuppressOutput));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SuppressOutput not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SuppressOutput));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SuppressOutput not found");
            }
            
            // Setting this flag only changes the stored native setting and notifies; this class
            // sends nothing else to the native side.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SuppressOutput);
        }
    }

    public bool SurfaceCommandsEnabled
    {
        get
        {
            // Same key-name-to-index lookup as every other flag, resolved on each access.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SurfaceCommandsEnabled));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SurfaceCommandsEnabled not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SurfaceCommandsEnabled));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SurfaceCommandsEnabled not found");
            }
            
            // Handlers see Settings.FreeRDP_SurfaceCommandsEnabled only when the native setter
            // reports true.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SurfaceCommandsEnabled);
        }
    }

    /// <summary>
    /// Separate key from SurfaceCommandsEnabled; changing one here leaves the other as it was.
    /// </summary>
    public bool SurfaceFrameMarkerEnabled
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SurfaceFrameMarkerEnabled));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SurfaceFrameMarkerEnabled not found");
            }
            
            // The getter has no side effects beyond the lookup and the native read.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SurfaceFrameMarkerEnabled));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SurfaceFrameMarkerEnabled not found");
            }
            
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SurfaceFrameMarkerEnabled);
        }
    }

    /// <summary>
    /// Managed state is not touched by this flag; it lives only in the native settings reached
    /// through Handle.
    /// </summary>
    public bool SuspendInput
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SuspendInput));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SuspendInput not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SuspendInput));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SuspendInput not found");
            }
            
            // Example: assigning false with the key resolved to a non-negative index writes false
            // natively and notifies only if the call returns true.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SuspendInput);
        }
    }

    /// <summary>
    /// Independent of SupportDynamicChannels and SynchronousStaticChannels; each has its own key
    /// and nothing here ties them together.
    /// </summary>
    public bool SynchronousDynamicChannels
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SynchronousDynamicChannels));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SynchronousDynamicChannels not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SynchronousDynamicChannels));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SynchronousDynamicChannels not found");
            }
            
            // The same settings pointer and key shape are used for write and read, so a value
            // written here is what the getter reads back from the same key.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SynchronousDynamicChannels);
        }
    }

    /// <summary>
    /// Static counterpart to SynchronousDynamicChannels, with its own key and event member.
    /// </summary>
    public bool SynchronousStaticChannels
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SynchronousStaticChannels));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SynchronousStaticChannels not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_SynchronousStaticChannels));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SynchronousStaticChannels not found");
            }
            
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            // Notification carries FreeRDP_SynchronousStaticChannels, not the dynamic member, even
            // though the names differ by one word.
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SynchronousStaticChannels);
        }
    }

    public bool TcpKeepAlive
    {
        get
        {
            // Resolved per access like the rest; no key is cached even for frequently read flags.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_TcpKeepAlive));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TcpKeepAlive not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_TcpKeepAlive));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TcpKeepAlive not found");
            }
            
            // Returns to the caller without error even if the native setter reports false.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_TcpKeepAlive);
        }
    }

    /// <summary>
    /// TlsSecurity and UseRdpSecurityLayer are separate keys; setting one here does not adjust the
    /// other.
    /// </summary>
    public bool TlsSecurity
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_TlsSecurity));
            if (key.ToInt64() < 0)
            {
                // Thrown with the same plain Exception type as every other key lookup failure.
                throw new Exception("key FreeRDP_TlsSecurity not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_TlsSecurity));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TlsSecurity not found");
            }
            
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_TlsSecurity);
        }
    }

    public bool ToggleFullscreen
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_ToggleFullscreen));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ToggleFullscreen not found");
            }
            
            // Reads the stored flag; the getter itself performs no fullscreen action.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_ToggleFullscreen));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ToggleFullscreen not found");
            }
            
            // The only effect beyond storing the flag is the OnSettingChanged notification, raised
            // when the native call returns true.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_ToggleFullscreen);
        }
    }

    /// <summary>
    /// TransportDump, TransportDumpReplay and TransportDumpReplayNodelay are three separate keys,
    /// each set on its own.
    /// </summary>
    public bool TransportDump
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_TransportDump));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TransportDump not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_TransportDump));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TransportDump not found");
            }
            
            // Writing this flag does not touch the two replay flags that follow.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_TransportDump);
        }
    }

    public bool TransportDumpReplay
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_TransportDumpReplay));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TransportDumpReplay not found");
            }
            
            // Reads only this key; the related dump and nodelay flags must be read through their
            // own properties.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_TransportDumpReplay));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TransportDumpReplay not found");
            }
            
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_TransportDumpReplay);
        }
    }

    public bool TransportDumpReplayNodelay
    {
        get
        {
            // Lookup string is "FreeRDP_TransportDumpReplayNodelay", the full member name produced
            // by nameof.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_TransportDumpReplayNodelay));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TransportDumpReplayNodelay not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_TransportDumpReplayNodelay));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TransportDumpReplayNodelay not found");
            }
            
            // Independent of TransportDumpReplay here; setting this to true leaves the replay flag
            // as it was.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_TransportDumpReplayNodelay);
        }
    }

    public bool UnicodeInput
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UnicodeInput));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UnicodeInput not found");
            }
            
            // Value comes straight from the native settings each time; nothing on the managed side
            // overrides it.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UnicodeInput));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UnicodeInput not found");
            }
            
            // Example: setting UnicodeInput to true fires OnSettingChanged with
            // Settings.FreeRDP_UnicodeInput when the native call returns true.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_UnicodeInput);
        }
    }

    public bool UnmapButtons
    {
        get
        {
            // A negative key here throws before the native settings are fetched.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UnmapButtons));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UnmapButtons not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UnmapButtons));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UnmapButtons not found");
            }
            
            // The event fires after this write, so handlers reading UnmapButtons see the new
            // value.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_UnmapButtons);
        }
    }

    public bool UseCommonStdioCallbacks
    {
        get
        {
            // Lookup string is "FreeRDP_UseCommonStdioCallbacks"; the error message below spells
            // the same name as a literal.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UseCommonStdioCallbacks));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UseCommonStdioCallbacks not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UseCommonStdioCallbacks));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UseCommonStdioCallbacks not found");
            }
            
            // Only the native return decides notification; the managed side never compares old and
            // new values.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_UseCommonStdioCallbacks);
        }
    }

    public bool UseMultimon
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UseMultimon));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UseMultimon not found");
            }
            
            // Reads the single flag; this code does not read or change any monitor list.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UseMultimon));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UseMultimon not found");
            }
            
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_UseMultimon);
        }
    }

    public bool UseRdpSecurityLayer
    {
        get
        {
            // Resolved by name on every access, like every other flag.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UseRdpSecurityLayer));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UseRdpSecurityLayer not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UseRdpSecurityLayer));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UseRdpSecurityLayer not found");
            }
            
            // Writing this flag does not change TlsSecurity; the two are set through separate
            // keys.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_UseRdpSecurityLayer);
        }
    }

    public bool UsingSavedCredentials
    {
        get
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UsingSavedCredentials));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UsingSavedCredentials not found");
            }
            
            // Reports only the stored flag; no credential data is read here.
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_UsingSavedCredentials));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UsingSavedCredentials not found");
            }
            
            // Assigning this property changes the stored flag and may notify; no credentials are
            // stored or cleared by this setter.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_UsingSavedCredentials);
        }
    }

    public bool VideoDisable
    {
        get
        {
            // Lookup string is "FreeRDP_VideoDisable"; the flag is independent of
            // SupportVideoOptimized in this code.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_VideoDisable));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_VideoDisable not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_VideoDisable));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_VideoDisable not found");
            }
            
            // Example: setting VideoDisable to true leaves SupportVideoOptimized untouched; only
            // this key is written.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_VideoDisable);
        }
    }

    public bool VmConnectMode
    {
        get
        {
            // A negative key from the lookup throws here before any native read.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_VmConnectMode));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_VmConnectMode not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_VmConnectMode));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_VmConnectMode not found");
            }
            
            // Notification, if any, carries Settings.FreeRDP_VmConnectMode after the native write
            // has completed.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_VmConnectMode);
        }
    }

    public bool WaitForOutputBufferFlush
    {
        get
        {
            // Last flag in this group; the same lookup, sign check and read apply.
            nint key = GetKeyForName(nameof(Settings.FreeRDP_WaitForOutputBufferFlush));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_WaitForOutputBufferFlush not found");
            }
            
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            nint key = GetKeyForName(nameof(Settings.FreeRDP_WaitForOutputBufferFlush));
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_WaitForOutputBufferFlush not found");
            }
            
            // As with every setter, a true native return is the single condition for raising
            // OnSettingChanged, and handlers run before the assignment returns.
            bool changed = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value);
            
            if (changed)
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_WaitForOutputBufferFlush);
        }
    }
}
