/*
 * Maps named on/off entries of the native session settings onto bool properties of NativeRdp.
 * Every getter and setter first resolves its setting name to a key through GetKeyForName and
 * throws if the key is negative, before any native call is made. It then fetches the settings
 * block from Handle and reads or writes the flag through the Ffi bindings. A setter raises
 * OnSettingChanged, with the matching Settings member, only when the native write returns true.
 * Nothing is cached, so each access repeats the lookup and the fetch, and no property reads or
 * depends on another.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO.Pipes;
using System.Security.Cryptography;

namespace Daldevel.Rdp.Native
{
	public partial class NativeRdp : IDisposable
	{
		/// <summary>
		/// Wraps the FreeRDP_HasQoeEvent key. Three places must name the same setting: the string
		/// passed to GetKeyForName, the exception text and the Settings member sent with the event.
		/// Renaming one of them means changing all three in both accessors.
		/// </summary>
		public bool HasQoeEvent
		{
			get
			{
				// The key is resolved again on every get. Only a negative result counts as
				// missing: -1 gives -1 < 0 and throws, while 0 passes the check and is used as a
				// real key.
				var key = GetKeyForName("FreeRDP_HasQoeEvent");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_HasQoeEvent not found");
				}
				// The settings are fetched from Handle at the moment of the call, so the result is
				// whatever the native side holds now, not a managed copy.
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_HasQoeEvent");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_HasQoeEvent not found");
				}
				// The setter ignores the native call's return value except to decide the event. On
				// true the event fires; on false the setter returns normally without throwing and
				// without notifying anyone.
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					// No old value is compared here, so writing the same value twice raises the
					// event twice. Handlers run synchronously on the setter's thread. If a handler
					// throws, the exception leaves the setter after the native value has already
					// been written.
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_HasQoeEvent);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_HasRelativeMouseEvent key. It is stored apart from
		/// MouseUseRelativeMove, which has its own key, and neither property reads the other.
		/// </summary>
		public bool HasRelativeMouseEvent
		{
			get
			{
				var key = GetKeyForName("FreeRDP_HasRelativeMouseEvent");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_HasRelativeMouseEvent not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				// The setter does its own lookup instead of reusing one from the getter. If the
				// key resolves negative at set time, the setter throws before touching the native
				// settings, even if an earlier get worked.
				var key = GetKeyForName("FreeRDP_HasRelativeMouseEvent");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_HasRelativeMouseEvent not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_HasRelativeMouseEvent);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_HiDefRemoteApp key. A missing key raises the base Exception type, so
		/// callers can tell this failure apart from others only by its message text.
		/// </summary>
		public bool HiDefRemoteApp
		{
			get
			{
				var key = GetKeyForName("FreeRDP_HiDefRemoteApp");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_HiDefRemoteApp not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_HiDefRemoteApp");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_HiDefRemoteApp not found");
				}
				// Example: setting true when the native write returns true raises OnSettingChanged
				// once with Settings.FreeRDP_HiDefRemoteApp. If the write returns false, no event
				// is raised.
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_HiDefRemoteApp);
				}
			}
		}
		/// <summary>
		/// Writes only the FreeRDP_IPv6Enabled key. It never changes PreferIPv6OverIPv4, and
		/// neither setter checks the other, so all four combinations of the two flags can be
		/// stored.
		/// </summary>
		public bool IPv6Enabled
		{
			get
			{
				var key = GetKeyForName("FreeRDP_IPv6Enabled");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_IPv6Enabled not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_IPv6Enabled");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_IPv6Enabled not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_IPv6Enabled);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_IgnoreCertificate key. Reading this property never raises
		/// OnSettingChanged; only a set whose native write returns true does.
		/// </summary>
		public bool IgnoreCertificate
		{
			get
			{
				var key = GetKeyForName("FreeRDP_IgnoreCertificate");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_IgnoreCertificate not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_IgnoreCertificate");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_IgnoreCertificate not found");
				}
				// The sender passed to listeners is this instance, so a handler shared by several
				// NativeRdp objects can tell which session changed.
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_IgnoreCertificate);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_IgnoreInvalidDevices key, using the same order of steps as every other
		/// flag: look up the key, check it, fetch the settings, call native, then notify.
		/// </summary>
		public bool IgnoreInvalidDevices
		{
			get
			{
				var key = GetKeyForName("FreeRDP_IgnoreInvalidDevices");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_IgnoreInvalidDevices not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_IgnoreInvalidDevices");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_IgnoreInvalidDevices not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_IgnoreInvalidDevices);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_JpegCodec key. It is independent of the NSCodec flags and
		/// PlayRemoteFx; no setter here changes another flag's key.
		/// </summary>
		public bool JpegCodec
		{
			get
			{
				var key = GetKeyForName("FreeRDP_JpegCodec");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_JpegCodec not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_JpegCodec");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_JpegCodec not found");
				}
				// When this write returns false, a later get returns whatever the native side
				// still holds, because the managed side keeps no value of its own.
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_JpegCodec);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_KerberosRdgIsProxy key. Like all flags here, it is read and written
		/// straight through the native settings, with no range check beyond the key test.
		/// </summary>
		public bool KerberosRdgIsProxy
		{
			get
			{
				var key = GetKeyForName("FreeRDP_KerberosRdgIsProxy");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_KerberosRdgIsProxy not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_KerberosRdgIsProxy");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_KerberosRdgIsProxy not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_KerberosRdgIsProxy);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_ListMonitors key. A get returns the native value as a C# bool, and a
		/// set passes value through unchanged.
		/// </summary>
		public bool ListMonitors
		{
			get
			{
				var key = GetKeyForName("FreeRDP_ListMonitors");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ListMonitors not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_ListMonitors");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ListMonitors not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_ListMonitors);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_LocalConnection key. Each access calls GetSettings(Handle) anew, so
		/// the property needs Handle to be usable every time it is touched, not only at first use.
		/// </summary>
		public bool LocalConnection
		{
			get
			{
				var key = GetKeyForName("FreeRDP_LocalConnection");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_LocalConnection not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_LocalConnection");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_LocalConnection not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_LocalConnection);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_LogonErrors key. It is written separately from LogonNotify, and
		/// setting one never raises an event for the other.
		/// </summary>
		public bool LogonErrors
		{
			get
			{
				var key = GetKeyForName("FreeRDP_LogonErrors");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_LogonErrors not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_LogonErrors");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_LogonErrors not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_LogonErrors);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_LogonNotify key. The event carries Settings.FreeRDP_LogonNotify, so a
		/// listener that handles both logon flags can branch on that member.
		/// </summary>
		public bool LogonNotify
		{
			get
			{
				var key = GetKeyForName("FreeRDP_LogonNotify");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_LogonNotify not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_LogonNotify");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_LogonNotify not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_LogonNotify);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_LongCredentialsSupported key. The getter and setter throw the same
		/// message for a missing key, so a failed read and a failed write look alike.
		/// </summary>
		public bool LongCredentialsSupported
		{
			get
			{
				var key = GetKeyForName("FreeRDP_LongCredentialsSupported");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_LongCredentialsSupported not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_LongCredentialsSupported");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_LongCredentialsSupported not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_LongCredentialsSupported);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_LyncRdpMode key. The key lookup and the sign check are repeated for
		/// get and set, matching every other flag in this class.
		/// </summary>
		public bool LyncRdpMode
		{
			get
			{
				var key = GetKeyForName("FreeRDP_LyncRdpMode");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_LyncRdpMode not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_LyncRdpMode");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_LyncRdpMode not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_LyncRdpMode);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_MaximizeShell key. Listeners get notified only after the native write
		/// returns true, so the new value can already be read from inside a handler.
		/// </summary>
		public bool MaximizeShell
		{
			get
			{
				var key = GetKeyForName("FreeRDP_MaximizeShell");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MaximizeShell not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_MaximizeShell");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MaximizeShell not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_MaximizeShell);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_MouseAttached key. It is one of four mouse flags, each with its own
		/// key. Writing one never updates or checks MouseHasWheel, MouseMotion or
		/// MouseUseRelativeMove.
		/// </summary>
		public bool MouseAttached
		{
			get
			{
				var key = GetKeyForName("FreeRDP_MouseAttached");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MouseAttached not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_MouseAttached");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MouseAttached not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_MouseAttached);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_MouseHasWheel key. It can be set to true while MouseAttached is false,
		/// because nothing here links the two.
		/// </summary>
		public bool MouseHasWheel
		{
			get
			{
				var key = GetKeyForName("FreeRDP_MouseHasWheel");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MouseHasWheel not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_MouseHasWheel");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MouseHasWheel not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_MouseHasWheel);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_MouseMotion key. As with the other flags, assigning the same value
		/// again still calls native and can notify again.
		/// </summary>
		public bool MouseMotion
		{
			get
			{
				var key = GetKeyForName("FreeRDP_MouseMotion");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MouseMotion not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_MouseMotion");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MouseMotion not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_MouseMotion);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_MouseUseRelativeMove key, which is separate from
		/// HasRelativeMouseEvent. A caller that wants both flags must set both.
		/// </summary>
		public bool MouseUseRelativeMove
		{
			get
			{
				var key = GetKeyForName("FreeRDP_MouseUseRelativeMove");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MouseUseRelativeMove not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_MouseUseRelativeMove");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MouseUseRelativeMove not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_MouseUseRelativeMove);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_MstscCookieMode key. A negative key stops the get or set before
		/// GetSettings is called, so a missing key never reaches native code.
		/// </summary>
		public bool MstscCookieMode
		{
			get
			{
				var key = GetKeyForName("FreeRDP_MstscCookieMode");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MstscCookieMode not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_MstscCookieMode");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MstscCookieMode not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_MstscCookieMode);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_MultiTouchGestures key, which is stored apart from MultiTouchInput.
		/// Each of the two raises only its own Settings member.
		/// </summary>
		public bool MultiTouchGestures
		{
			get
			{
				var key = GetKeyForName("FreeRDP_MultiTouchGestures");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MultiTouchGestures not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_MultiTouchGestures");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MultiTouchGestures not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_MultiTouchGestures);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_MultiTouchInput key. Enabling it does not turn on MultiTouchGestures,
		/// since the setter writes just this key.
		/// </summary>
		public bool MultiTouchInput
		{
			get
			{
				var key = GetKeyForName("FreeRDP_MultiTouchInput");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MultiTouchInput not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_MultiTouchInput");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_MultiTouchInput not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_MultiTouchInput);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_NSCodec key. The two NSCodecAllow flags below have their own keys and
		/// stay as they are when this one changes.
		/// </summary>
		public bool NSCodec
		{
			get
			{
				var key = GetKeyForName("FreeRDP_NSCodec");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NSCodec not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_NSCodec");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NSCodec not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_NSCodec);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_NSCodecAllowDynamicColorFidelity key. It can be written whether
		/// NSCodec is true or false, because no setter here reads NSCodec first.
		/// </summary>
		public bool NSCodecAllowDynamicColorFidelity
		{
			get
			{
				var key = GetKeyForName("FreeRDP_NSCodecAllowDynamicColorFidelity");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NSCodecAllowDynamicColorFidelity not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_NSCodecAllowDynamicColorFidelity");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NSCodecAllowDynamicColorFidelity not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_NSCodecAllowDynamicColorFidelity);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_NSCodecAllowSubsampling key, independent of both NSCodec and
		/// NSCodecAllowDynamicColorFidelity.
		/// </summary>
		public bool NSCodecAllowSubsampling
		{
			get
			{
				var key = GetKeyForName("FreeRDP_NSCodecAllowSubsampling");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NSCodecAllowSubsampling not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_NSCodecAllowSubsampling");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NSCodecAllowSubsampling not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_NSCodecAllowSubsampling);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_NegotiateSecurityLayer key. It is written on its own and does not
		/// change NlaSecurity.
		/// </summary>
		public bool NegotiateSecurityLayer
		{
			get
			{
				var key = GetKeyForName("FreeRDP_NegotiateSecurityLayer");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NegotiateSecurityLayer not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_NegotiateSecurityLayer");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NegotiateSecurityLayer not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_NegotiateSecurityLayer);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_NetworkAutoDetect key. Its event argument is
		/// Settings.FreeRDP_NetworkAutoDetect, which matches the string used for the lookup.
		/// </summary>
		public bool NetworkAutoDetect
		{
			get
			{
				var key = GetKeyForName("FreeRDP_NetworkAutoDetect");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NetworkAutoDetect not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_NetworkAutoDetect");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NetworkAutoDetect not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_NetworkAutoDetect);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_NlaSecurity key. Nothing here keeps it consistent with
		/// NegotiateSecurityLayer, so both are stored exactly as set.
		/// </summary>
		public bool NlaSecurity
		{
			get
			{
				var key = GetKeyForName("FreeRDP_NlaSecurity");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NlaSecurity not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_NlaSecurity");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NlaSecurity not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_NlaSecurity);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_NoBitmapCompressionHeader key. Each get and set calls GetKeyForName,
		/// so a loop over many flags does one lookup per access.
		/// </summary>
		public bool NoBitmapCompressionHeader
		{
			get
			{
				var key = GetKeyForName("FreeRDP_NoBitmapCompressionHeader");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NoBitmapCompressionHeader not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_NoBitmapCompressionHeader");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_NoBitmapCompressionHeader not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_NoBitmapCompressionHeader);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_OldLicenseBehaviour key. The spelling in the property, the key string
		/// and the Settings member must match exactly for the lookup and the event to refer to the
		/// same entry.
		/// </summary>
		public bool OldLicenseBehaviour
		{
			get
			{
				var key = GetKeyForName("FreeRDP_OldLicenseBehaviour");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_OldLicenseBehaviour not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_OldLicenseBehaviour");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_OldLicenseBehaviour not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_OldLicenseBehaviour);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_PasswordIsSmartcardPin key. This property holds only the on/off flag;
		/// it stores no password or PIN text.
		/// </summary>
		public bool PasswordIsSmartcardPin
		{
			get
			{
				var key = GetKeyForName("FreeRDP_PasswordIsSmartcardPin");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PasswordIsSmartcardPin not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_PasswordIsSmartcardPin");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PasswordIsSmartcardPin not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_PasswordIsSmartcardPin);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_PercentScreenUseHeight key. It is written apart from
		/// PercentScreenUseWidth, so setting one leaves the other as it was.
		/// </summary>
		public bool PercentScreenUseHeight
		{
			get
			{
				var key = GetKeyForName("FreeRDP_PercentScreenUseHeight");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PercentScreenUseHeight not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_PercentScreenUseHeight");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PercentScreenUseHeight not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_PercentScreenUseHeight);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_PercentScreenUseWidth key. Setting both the height and width flags
		/// raises two separate events, one per successful write.
		/// </summary>
		public bool PercentScreenUseWidth
		{
			get
			{
				var key = GetKeyForName("FreeRDP_PercentScreenUseWidth");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PercentScreenUseWidth not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_PercentScreenUseWidth");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PercentScreenUseWidth not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_PercentScreenUseWidth);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_PlayRemoteFx key. It is independent of the codec flags above, since
		/// its setter writes only this key.
		/// </summary>
		public bool PlayRemoteFx
		{
			get
			{
				var key = GetKeyForName("FreeRDP_PlayRemoteFx");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PlayRemoteFx not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_PlayRemoteFx");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PlayRemoteFx not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_PlayRemoteFx);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_PreferIPv6OverIPv4 key. It can be set to true while IPv6Enabled is
		/// false, because neither setter checks the other.
		/// </summary>
		public bool PreferIPv6OverIPv4
		{
			get
			{
				var key = GetKeyForName("FreeRDP_PreferIPv6OverIPv4");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PreferIPv6OverIPv4 not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_PreferIPv6OverIPv4");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PreferIPv6OverIPv4 not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_PreferIPv6OverIPv4);
				}
			}
		}
		/// <summary>
		/// Wraps the FreeRDP_PrintReconnectCookie key. It follows the same steps as every flag
		/// here: a negative key throws, a true native write notifies, and a false one returns
		/// quietly.
		/// </summary>
		public bool PrintReconnectCookie
		{
			get
			{
				var key = GetKeyForName("FreeRDP_PrintReconnectCookie");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PrintReconnectCookie not found");
				}
				return (NativeRdp.Ffi.freerdp_settings_get_bool((NativeRdp.Ffi.GetSettings(Handle)), (key)));
			}
			set
			{
				var key = GetKeyForName("FreeRDP_PrintReconnectCookie");
				if ((key).ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_PrintReconnectCookie not found");
				}
				if (NativeRdp.Ffi.freerdp_settings_set_bool((NativeRdp.Ffi.GetSettings(Handle)), (key), value))
				{
					OnSettingChanged?.Invoke(this, NativeRdp.Settings.FreeRDP_PrintReconnectCookie);
				}
			}
		}
	}
}
