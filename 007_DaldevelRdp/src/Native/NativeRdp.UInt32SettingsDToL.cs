/*
 * Maps FreeRDP's 32-bit unsigned session settings onto uint properties. Each getter and setter
 * takes the same path: GetKeyForName turns the setting's name into a key id, a negative id aborts
 * with a plain Exception, and otherwise Ffi.GetSettings(Handle) supplies the native settings
 * pointer for the freerdp_settings_get_uint32 or freerdp_settings_set_uint32 call. Nothing is
 * cached, so every access does a fresh lookup and works on the live settings behind Handle. A
 * write raises OnSettingChanged with the matching Settings member only when the native setter
 * reports success.
 */
#nullable disable
using System;

namespace Daldevel.Rdp.Native
{
    public partial class NativeRdp : IDisposable
    {
        /// <summary>
        /// Reads and writes only this one key, so DesktopWidth is never touched here. A caller who
        /// needs the two widths to agree must assign both, and each assignment raises its own
        /// event.
        /// </summary>
        public uint DesktopPhysicalWidth
        {
            get
            {
                // The string must match a name that GetKeyForName knows, character for character.
                // A typo is not caught at compile time; it only appears as the not-found exception
                // on the first read or write.
                nint id = GetKeyForName("FreeRDP_DesktopPhysicalWidth");

                // Only a negative id counts as missing, so an id of 0 is a valid key. For example,
                // if GetKeyForName returns -1, ToInt64() gives -1 and the throw below runs, while
                // 0 goes on to the native call.
                if (id.ToInt64() < 0)
                {
                    // The thrown type is System.Exception, so callers cannot catch this case by a
                    // narrower type; the message names the key that failed to resolve.
                    throw new Exception($"key FreeRDP_DesktopPhysicalWidth not found");
                }
                else
                {
                    // The settings pointer is taken from Handle on every read rather than stored,
                    // so the value returned is whatever the native settings hold at this moment.
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            // The setter repeats the key lookup instead of sharing it with the getter, so a read
            // followed by a write resolves the name twice.
            set
            {
                nint id = GetKeyForName("FreeRDP_DesktopPhysicalWidth");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DesktopPhysicalWidth not found");
                }
                else
                {
                    // The native setter's bool result decides whether listeners hear of the write.
                    // On false the setter returns quietly, with no exception and no event, so
                    // nothing here tells the caller that the value was not stored.
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        // Because of the null-conditional call, a write with no subscribers still
                        // updates the native setting. When there are subscribers, each handler
                        // runs synchronously on the writing thread before the setter returns, and
                        // it receives this instance and the Settings member naming the key.
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DesktopPhysicalWidth);
                    }
                }
            }
        }
        /// <summary>
        /// DesktopPosX and DesktopPosY are written separately, and each write raises its own event.
        /// Moving to (100, 200) therefore takes two assignments and gives two OnSettingChanged
        /// calls, so a listener reacting to the X event still reads the old Y.
        /// </summary>
        public uint DesktopPosX
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DesktopPosX");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DesktopPosX not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DesktopPosX");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DesktopPosX not found");
                }
                else
                {
                    // No comparison with the stored value is made, so assigning the value already
                    // held still calls the native setter and, on success, still raises the event.
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DesktopPosX);
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same lookup, read and write path as DesktopPosX. The two coordinates share no
        /// state in this class except the native settings object.
        /// </summary>
        public uint DesktopPosY
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DesktopPosY");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DesktopPosY not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DesktopPosY");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DesktopPosY not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DesktopPosY);
                    }
                }
            }
        }
        /// <summary>
        /// The value is passed through unchecked: any uint from 0 to 4294967295 reaches the native
        /// setter. Whether it is accepted is decided there and is seen here only through the
        /// returned bool.
        /// </summary>
        public uint DesktopScaleFactor
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DesktopScaleFactor");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DesktopScaleFactor not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DesktopScaleFactor");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DesktopScaleFactor not found");
                }
                else
                {
                    // A rejected value leaves the previous native value in place, and a later read
                    // through the getter shows that old value.
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DesktopScaleFactor);
                    }
                }
            }
        }
        /// <summary>
        /// Independent of DesktopPhysicalWidth and DesktopScaleFactor. A width change announces
        /// only FreeRDP_DesktopWidth, so a listener that tracks the overall display geometry has to
        /// watch several Settings members.
        /// </summary>
        public uint DesktopWidth
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DesktopWidth");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DesktopWidth not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DesktopWidth");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DesktopWidth not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DesktopWidth);
                    }
                }
            }
        }
        /// <summary>
        /// DeviceArraySize and DeviceCount are written independently. Setting one does not adjust
        /// the other, and this code enforces no relation between them.
        /// </summary>
        public uint DeviceArraySize
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DeviceArraySize");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DeviceArraySize not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DeviceArraySize");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DeviceArraySize not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        // The event names only this key, so a listener cannot tell from it whether
                        // DeviceCount is about to change too.
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DeviceArraySize);
                    }
                }
            }
        }
        /// <summary>
        /// Each of the two device writes raises its own event. Depending on the caller's order, a
        /// listener notified of DeviceCount may see the array size from before or after its change.
        /// </summary>
        public uint DeviceCount
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DeviceCount");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DeviceCount not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DeviceCount");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DeviceCount not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DeviceCount);
                    }
                }
            }
        }
        /// <summary>
        /// Separate from DesktopScaleFactor: the two keys are resolved, stored and announced
        /// independently, and neither write changes the other.
        /// </summary>
        public uint DeviceScaleFactor
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DeviceScaleFactor");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DeviceScaleFactor not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DeviceScaleFactor");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DeviceScaleFactor not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DeviceScaleFactor);
                    }
                }
            }
        }
        /// <summary>
        /// Forms a pair with DrawNineGridCacheSize that is set through two separate native calls.
        /// Nothing here checks that the two values suit each other.
        /// </summary>
        public uint DrawNineGridCacheEntries
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DrawNineGridCacheEntries");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DrawNineGridCacheEntries not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DrawNineGridCacheEntries");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DrawNineGridCacheEntries not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DrawNineGridCacheEntries);
                    }
                }
            }
        }
        /// <summary>
        /// Setting the size does not re-read or re-announce DrawNineGridCacheEntries. Only
        /// FreeRDP_DrawNineGridCacheSize reaches listeners.
        /// </summary>
        public uint DrawNineGridCacheSize
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DrawNineGridCacheSize");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DrawNineGridCacheSize not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DrawNineGridCacheSize");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DrawNineGridCacheSize not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DrawNineGridCacheSize);
                    }
                }
            }
        }
        /// <summary>
        /// Like DeviceArraySize, this is stored with no link to its count. Changing it here neither
        /// moves nor checks DynamicChannelCount.
        /// </summary>
        public uint DynamicChannelArraySize
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DynamicChannelArraySize");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DynamicChannelArraySize not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DynamicChannelArraySize");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DynamicChannelArraySize not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DynamicChannelArraySize);
                    }
                }
            }
        }
        /// <summary>
        /// Reads come straight from the native settings. If native code changes the channel count
        /// during a session, the getter returns the new number, but no OnSettingChanged event is
        /// raised for that change.
        /// </summary>
        public uint DynamicChannelCount
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_DynamicChannelCount");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DynamicChannelCount not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_DynamicChannelCount");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_DynamicChannelCount not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_DynamicChannelCount);
                    }
                }
            }
        }
        /// <summary>
        /// The whole 32-bit value is replaced on each write, so adding one bit takes a read, an OR
        /// and a write. For example, reading 0x0001, OR-ing in 0x0004 and assigning 0x0005. Those
        /// are two separate native calls, and nothing here holds them together against another
        /// writer.
        /// </summary>
        public uint EarlyCapabilityFlags
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_EarlyCapabilityFlags");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_EarlyCapabilityFlags not found");
                }
                else
                {
                    // Returns the raw bits unchanged. Any splitting into individual flags is left
                    // to the caller.
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_EarlyCapabilityFlags");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_EarlyCapabilityFlags not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_EarlyCapabilityFlags);
                    }
                }
            }
        }
        /// <summary>
        /// The level is stored as a bare uint with no range check here. Any number the native
        /// setter accepts is kept and announced.
        /// </summary>
        public uint EncryptionLevel
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_EncryptionLevel");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_EncryptionLevel not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_EncryptionLevel");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_EncryptionLevel not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_EncryptionLevel);
                    }
                }
            }
        }
        /// <summary>
        /// Like EarlyCapabilityFlags, the value is replaced as a whole. Assigning 0 clears every
        /// bit in one write and, if the native call succeeds, raises one event.
        /// </summary>
        public uint EncryptionMethods
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_EncryptionMethods");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_EncryptionMethods not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_EncryptionMethods");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_EncryptionMethods not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_EncryptionMethods);
                    }
                }
            }
        }
        /// <summary>
        /// Kept apart from EncryptionMethods: changing one never rewrites the other, and each
        /// raises an event only for its own key.
        /// </summary>
        public uint ExtEncryptionMethods
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_ExtEncryptionMethods");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_ExtEncryptionMethods not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_ExtEncryptionMethods");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_ExtEncryptionMethods not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_ExtEncryptionMethods);
                    }
                }
            }
        }
        /// <summary>
        /// The interval is passed through as given. A value of 0 is stored like any other number,
        /// because this code gives no number a special meaning.
        /// </summary>
        public uint FakeMouseMotionInterval
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_FakeMouseMotionInterval");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_FakeMouseMotionInterval not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_FakeMouseMotionInterval");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_FakeMouseMotionInterval not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_FakeMouseMotionInterval);
                    }
                }
            }
        }
        /// <summary>
        /// Although the name suggests an on/off switch, the property carries the full uint. Values
        /// other than 0 and 1 are passed to the native setter unchanged rather than folded to a
        /// boolean.
        /// </summary>
        public uint Floatbar
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_Floatbar");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_Floatbar not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_Floatbar");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_Floatbar not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_Floatbar);
                    }
                }
            }
        }
        /// <summary>
        /// Any uint is forwarded, and the native setter's result alone decides whether it is stored
        /// and announced.
        /// </summary>
        public uint ForceIPvX
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_ForceIPvX");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_ForceIPvX not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_ForceIPvX");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_ForceIPvX not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_ForceIPvX);
                    }
                }
            }
        }
        /// <summary>
        /// A read after a successful write returns the value just stored, unless native code has
        /// changed it in between, because the getter always goes back to the settings object.
        /// </summary>
        public uint FrameAcknowledge
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_FrameAcknowledge");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_FrameAcknowledge not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_FrameAcknowledge");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_FrameAcknowledge not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_FrameAcknowledge);
                    }
                }
            }
        }
        /// <summary>
        /// Reads and writes only this length number. Nothing here touches any other gateway
        /// setting.
        /// </summary>
        public uint GatewayAcceptedCertLength
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_GatewayAcceptedCertLength");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GatewayAcceptedCertLength not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_GatewayAcceptedCertLength");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GatewayAcceptedCertLength not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAcceptedCertLength);
                    }
                }
            }
        }
        /// <summary>
        /// The value travels as an opaque uint. Its meaning is left to the native side and to
        /// whoever reads the event.
        /// </summary>
        public uint GatewayCredentialsSource
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_GatewayCredentialsSource");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GatewayCredentialsSource not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_GatewayCredentialsSource");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GatewayCredentialsSource not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayCredentialsSource);
                    }
                }
            }
        }
        /// <summary>
        /// Stored as a uint, so this code does not reject numbers above 65535. For example,
        /// assigning 70000 goes to the native setter as is, and only a false return would stop the
        /// event.
        /// </summary>
        public uint GatewayPort
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_GatewayPort");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GatewayPort not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_GatewayPort");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GatewayPort not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayPort);
                    }
                }
            }
        }
        /// <summary>
        /// Another opaque uint passed straight through. Changing it raises
        /// FreeRDP_GatewayUsageMethod only, not an event for GatewayPort or the other gateway keys.
        /// </summary>
        public uint GatewayUsageMethod
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_GatewayUsageMethod");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GatewayUsageMethod not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_GatewayUsageMethod");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GatewayUsageMethod not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayUsageMethod);
                    }
                }
            }
        }
        /// <summary>
        /// A bitmask replaced as a whole on each write. To change one bit, read the current value,
        /// apply the change and assign the result, keeping in mind that these are two native calls.
        /// </summary>
        public uint GfxCapsFilter
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_GfxCapsFilter");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GfxCapsFilter not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_GfxCapsFilter");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GfxCapsFilter not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxCapsFilter);
                    }
                }
            }
        }
        /// <summary>
        /// The level is forwarded unchecked. A rejected value leaves the old level in the native
        /// settings and raises no event.
        /// </summary>
        public uint GlyphSupportLevel
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_GlyphSupportLevel");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GlyphSupportLevel not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_GlyphSupportLevel");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_GlyphSupportLevel not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_GlyphSupportLevel);
                    }
                }
            }
        }
        /// <summary>
        /// Kept independent of JpegQuality: setting the codec id does not reset or announce the
        /// quality.
        /// </summary>
        public uint JpegCodecId
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_JpegCodecId");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_JpegCodecId not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_JpegCodecId");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_JpegCodecId not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_JpegCodecId);
                    }
                }
            }
        }
        /// <summary>
        /// No clamping happens here. For example, assigning 150 sends 150 to the native setter, and
        /// only its bool result decides whether the value sticks and the event fires.
        /// </summary>
        public uint JpegQuality
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_JpegQuality");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_JpegQuality not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_JpegQuality");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_JpegQuality not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_JpegQuality);
                    }
                }
            }
        }
        /// <summary>
        /// Read and written like every other key here. The value is not checked against any set of
        /// allowed numbers before the native call.
        /// </summary>
        public uint KeySpec
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_KeySpec");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeySpec not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_KeySpec");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeySpec not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_KeySpec);
                    }
                }
            }
        }
        /// <summary>
        /// The code page is stored as given. Changing KeyboardLayout, KeyboardType or
        /// KeyboardSubType does not touch it, and setting it does not touch them.
        /// </summary>
        public uint KeyboardCodePage
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_KeyboardCodePage");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardCodePage not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_KeyboardCodePage");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardCodePage not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_KeyboardCodePage);
                    }
                }
            }
        }
        /// <summary>
        /// A plain uint pass-through. The value is not validated or transformed on the way to the
        /// native settings.
        /// </summary>
        public uint KeyboardFunctionKey
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_KeyboardFunctionKey");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardFunctionKey not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_KeyboardFunctionKey");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardFunctionKey not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_KeyboardFunctionKey);
                    }
                }
            }
        }
        /// <summary>
        /// Only the stored number changes here. Whatever the native side does with it happens
        /// outside this setter.
        /// </summary>
        public uint KeyboardHook
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_KeyboardHook");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardHook not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_KeyboardHook");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardHook not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_KeyboardHook);
                    }
                }
            }
        }
        /// <summary>
        /// The layout is written alone. A caller changing layout, type and subtype together makes
        /// three assignments and gets up to three events, one per key, in the order it assigns
        /// them.
        /// </summary>
        public uint KeyboardLayout
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_KeyboardLayout");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardLayout not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_KeyboardLayout");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardLayout not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_KeyboardLayout);
                    }
                }
            }
        }
        /// <summary>
        /// Shares no state with KeyboardType here. Each is its own key and its own native call.
        /// </summary>
        public uint KeyboardSubType
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_KeyboardSubType");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardSubType not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_KeyboardSubType");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardSubType not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_KeyboardSubType);
                    }
                }
            }
        }
        /// <summary>
        /// Like the other keyboard values, this is stored unchecked. A listener receives
        /// FreeRDP_KeyboardType only when the native setter returns true.
        /// </summary>
        public uint KeyboardType
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_KeyboardType");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardType not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_KeyboardType");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_KeyboardType not found");
                }
                else
                {
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_KeyboardType);
                    }
                }
            }
        }
        /// <summary>
        /// Despite "Flag" in the name, the full uint is kept. Any bits the caller sets are stored
        /// as given, and reading them back returns the whole value.
        /// </summary>
        public uint LargePointerFlag
        {
            get
            {
                nint id = GetKeyForName("FreeRDP_LargePointerFlag");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_LargePointerFlag not found");
                }
                else
                {
                    return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), id);
                }
            }
            set
            {
                nint id = GetKeyForName("FreeRDP_LargePointerFlag");

                if (id.ToInt64() < 0)
                {
                    throw new Exception($"key FreeRDP_LargePointerFlag not found");
                }
                else
                {
                    // The final native call matches the rest: the settings pointer comes fresh
                    // from Handle, and the bool result gates the notification.
                    if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), id, value))
                    {
                        // The Settings member passed here must name the same key as the string
                        // looked up above, or listeners would be told about a different setting
                        // from the one written.
                        OnSettingChanged?.Invoke(this, Settings.FreeRDP_LargePointerFlag);
                    }
                }
            }
        }
    }
}
