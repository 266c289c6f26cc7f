/*
 * Exposes a group of on/off options from the native FreeRDP settings as C# bool properties on
 * NativeRdp, with names running from A to E. Each accessor gets the option's numeric key from its
 * name string through GetKeyForName and throws if that key is negative. It then reads or writes
 * through freerdp_settings_get_bool or freerdp_settings_set_bool on the settings object fetched
 * from Handle. A write raises OnSettingChanged with the matching Settings member only when the
 * native setter returns true. Nothing is cached, so every get and set repeats the key lookup and
 * the settings fetch.
 */
using System;
using System.Reflection.Metadata;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Daldevel.Rdp.Native;

public partial class NativeRdp:IDisposable
{
	/// <summary>
	/// AutoReconnectionEnabled maps to the native boolean keyed "FreeRDP_AutoReconnectionEnabled".
	/// Every property below has this same get/set shape and differs only in the name string and the
	/// Settings member passed to the event.
	/// </summary>
	public unsafe bool AutoReconnectionEnabled {
		get {
			// The key is looked up by name on every access rather than stored, so each read costs
			// one lookup plus one native read.
			var key = GetKeyForName("FreeRDP_AutoReconnectionEnabled");

			// A negative key means "not found". Testing the sign through ToInt64 keeps the native
			// call from ever receiving that key, and the plain Exception is what callers must
			// catch.
			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_AutoReconnectionEnabled not found");
			}

			// The settings object is fetched from Handle on each call, so the value read is
			// whatever the native side holds at that moment, including changes made outside this
			// class.
			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			// The setter repeats the getter's lookup and check, so an unknown name throws before
			// anything is written and before any event.
			var key = GetKeyForName("FreeRDP_AutoReconnectionEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_AutoReconnectionEnabled not found");
			}

			// The new value is not compared with the current one first, so assigning the value
			// already held still goes to the native setter.
			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			// The event fires only on a true return, and a false return raises no exception. A
			// caller learns of a failed write only by reading the property back. For example, a
			// rejected write of false keeps the old value and notifies no one.
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_AutoReconnectionEnabled);
			}
		}
	}
	/// <summary>
	/// The key string and the Settings member for AutoReconnectionPacketSupported must name the
	/// same option. A typo in the string fails at runtime with the not-found exception, while a
	/// wrong enum member still compiles and reports the wrong setting to listeners.
	/// </summary>
	public unsafe bool AutoReconnectionPacketSupported {
		get {
			var key = GetKeyForName("FreeRDP_AutoReconnectionPacketSupported");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_AutoReconnectionPacketSupported not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_AutoReconnectionPacketSupported");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_AutoReconnectionPacketSupported not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_AutoReconnectionPacketSupported);
			}
		}
	}
	/// <summary>
	/// BitmapCacheEnabled: reading throws, rather than returning false, when the key name cannot be
	/// resolved, so a missing key is distinguishable from an off setting.
	/// </summary>
	public unsafe bool BitmapCacheEnabled {
		get {
			var key = GetKeyForName("FreeRDP_BitmapCacheEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_BitmapCacheEnabled not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_BitmapCacheEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_BitmapCacheEnabled not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_BitmapCacheEnabled);
			}
		}
	}
	/// <summary>
	/// BitmapCachePersistEnabled: handlers receive this instance and
	/// Settings.FreeRDP_BitmapCachePersistEnabled, not the new value, so they must read the
	/// property again to learn it.
	/// </summary>
	public unsafe bool BitmapCachePersistEnabled {
		get {
			var key = GetKeyForName("FreeRDP_BitmapCachePersistEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_BitmapCachePersistEnabled not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_BitmapCachePersistEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_BitmapCachePersistEnabled not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_BitmapCachePersistEnabled);
			}
		}
	}
	/// <summary>
	/// BitmapCacheV3Enabled: a write does the key lookup, then the native set, then possibly the
	/// event, in that order. A throwing handler surfaces from the setter after the native value has
	/// already changed.
	/// </summary>
	public unsafe bool BitmapCacheV3Enabled {
		get {
			var key = GetKeyForName("FreeRDP_BitmapCacheV3Enabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_BitmapCacheV3Enabled not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_BitmapCacheV3Enabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_BitmapCacheV3Enabled not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_BitmapCacheV3Enabled);
			}
		}
	}
	/// <summary>
	/// BitmapCompressionDisabled: the name carries the disabled sense, and this wrapper does no
	/// inversion, so true is passed through unchanged.
	/// </summary>
	public unsafe bool BitmapCompressionDisabled {
		get {
			var key = GetKeyForName("FreeRDP_BitmapCompressionDisabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_BitmapCompressionDisabled not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_BitmapCompressionDisabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_BitmapCompressionDisabled not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_BitmapCompressionDisabled);
			}
		}
	}
	/// <summary>
	/// CertificateCallbackPreferPEM: the getter returns the native bool directly. The wrapper
	/// supplies no default, so before any write the value is whatever the native settings already
	/// held.
	/// </summary>
	public unsafe bool CertificateCallbackPreferPEM {
		get {
			var key = GetKeyForName("FreeRDP_CertificateCallbackPreferPEM");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_CertificateCallbackPreferPEM not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_CertificateCallbackPreferPEM");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_CertificateCallbackPreferPEM not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_CertificateCallbackPreferPEM);
			}
		}
	}
	/// <summary>
	/// CompressionEnabled, as a trace: assigning true looks up "FreeRDP_CompressionEnabled" and
	/// checks the key is not negative. It then writes true and, on a true return, invokes
	/// OnSettingChanged with Settings.FreeRDP_CompressionEnabled.
	/// </summary>
	public unsafe bool CompressionEnabled {
		get {
			var key = GetKeyForName("FreeRDP_CompressionEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_CompressionEnabled not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_CompressionEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_CompressionEnabled not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_CompressionEnabled);
			}
		}
	}
	/// <summary>
	/// ConnectChildSession: the null-conditional invoke lets writes succeed when there are no
	/// subscribers, so the event is optional.
	/// </summary>
	public unsafe bool ConnectChildSession {
		get {
			var key = GetKeyForName("FreeRDP_ConnectChildSession");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_ConnectChildSession not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_ConnectChildSession");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_ConnectChildSession not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_ConnectChildSession);
			}
		}
	}
	/// <summary>
	/// ConsoleSession: both accessors pass the result of Ffi.GetSettings(Handle) straight to the
	/// native call, with no check on it in between.
	/// </summary>
	public unsafe bool ConsoleSession {
		get {
			var key = GetKeyForName("FreeRDP_ConsoleSession");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_ConsoleSession not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_ConsoleSession");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_ConsoleSession not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_ConsoleSession);
			}
		}
	}
	/// <summary>
	/// CredentialsFromStdin: the exception message embeds the exact key string, so the failing
	/// property can be identified from the message alone.
	/// </summary>
	public unsafe bool CredentialsFromStdin {
		get {
			var key = GetKeyForName("FreeRDP_CredentialsFromStdin");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_CredentialsFromStdin not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_CredentialsFromStdin");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_CredentialsFromStdin not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_CredentialsFromStdin);
			}
		}
	}
	/// <summary>
	/// DeactivateClientDecoding: get and set each resolve the key independently. A
	/// read-modify-write such as x = !x therefore performs two lookups and two settings fetches.
	/// </summary>
	public unsafe bool DeactivateClientDecoding {
		get {
			var key = GetKeyForName("FreeRDP_DeactivateClientDecoding");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DeactivateClientDecoding not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DeactivateClientDecoding");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DeactivateClientDecoding not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DeactivateClientDecoding);
			}
		}
	}
	/// <summary>
	/// Decorations: the key string is the property name with a "FreeRDP_" prefix. Adding a property
	/// means copying this block and changing the string in all four places, plus the Settings
	/// member in the event.
	/// </summary>
	public unsafe bool Decorations {
		get {
			var key = GetKeyForName("FreeRDP_Decorations");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_Decorations not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_Decorations");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_Decorations not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_Decorations);
			}
		}
	}
	/// <summary>
	/// DesktopResize: the event reports only that the native setter returned true, not that the
	/// stored value actually differed from before.
	/// </summary>
	public unsafe bool DesktopResize {
		get {
			var key = GetKeyForName("FreeRDP_DesktopResize");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DesktopResize not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DesktopResize");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DesktopResize not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DesktopResize);
			}
		}
	}
	/// <summary>
	/// DeviceRedirection: the read path raises no event and writes nothing to the native settings.
	/// </summary>
	public unsafe bool DeviceRedirection {
		get {
			var key = GetKeyForName("FreeRDP_DeviceRedirection");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DeviceRedirection not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DeviceRedirection");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DeviceRedirection not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DeviceRedirection);
			}
		}
	}
	/// <summary>
	/// DisableCredentialsDelegation: true is stored as given. A successful write sends
	/// Settings.FreeRDP_DisableCredentialsDelegation to listeners.
	/// </summary>
	public unsafe bool DisableCredentialsDelegation {
		get {
			var key = GetKeyForName("FreeRDP_DisableCredentialsDelegation");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableCredentialsDelegation not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DisableCredentialsDelegation");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableCredentialsDelegation not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DisableCredentialsDelegation);
			}
		}
	}
	/// <summary>
	/// DisableCtrlAltDel: the value is forwarded without validation, so this wrapper accepts any
	/// bool and leaves rejection to the native return.
	/// </summary>
	public unsafe bool DisableCtrlAltDel {
		get {
			var key = GetKeyForName("FreeRDP_DisableCtrlAltDel");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableCtrlAltDel not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DisableCtrlAltDel");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableCtrlAltDel not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DisableCtrlAltDel);
			}
		}
	}
	/// <summary>
	/// DisableCursorBlinking: a failed lookup and a failed native write behave differently. The
	/// first throws; the second only skips the event.
	/// </summary>
	public unsafe bool DisableCursorBlinking {
		get {
			var key = GetKeyForName("FreeRDP_DisableCursorBlinking");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableCursorBlinking not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DisableCursorBlinking");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableCursorBlinking not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DisableCursorBlinking);
			}
		}
	}
	/// <summary>
	/// DisableCursorShadow: the getter's bool result alone cannot separate a false value from a
	/// native read that failed; only the missing-key case is reported.
	/// </summary>
	public unsafe bool DisableCursorShadow {
		get {
			var key = GetKeyForName("FreeRDP_DisableCursorShadow");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableCursorShadow not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DisableCursorShadow");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableCursorShadow not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DisableCursorShadow);
			}
		}
	}
	/// <summary>
	/// DisableFullWindowDrag: when renaming, keep the string key and the Settings member in step,
	/// since nothing here ties them together.
	/// </summary>
	public unsafe bool DisableFullWindowDrag {
		get {
			var key = GetKeyForName("FreeRDP_DisableFullWindowDrag");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableFullWindowDrag not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DisableFullWindowDrag");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableFullWindowDrag not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DisableFullWindowDrag);
			}
		}
	}
	/// <summary>
	/// DisableMenuAnims: because reads are not cached, polling this property always sees the
	/// current native value but repeats the name lookup each time.
	/// </summary>
	public unsafe bool DisableMenuAnims {
		get {
			var key = GetKeyForName("FreeRDP_DisableMenuAnims");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableMenuAnims not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DisableMenuAnims");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableMenuAnims not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DisableMenuAnims);
			}
		}
	}
	/// <summary>
	/// DisableRemoteAppCapsCheck: the property name, the key string without its prefix, and the
	/// Settings member without its prefix share one spelling. That shared spelling is how the three
	/// are kept aligned in this file.
	/// </summary>
	public unsafe bool DisableRemoteAppCapsCheck {
		get {
			var key = GetKeyForName("FreeRDP_DisableRemoteAppCapsCheck");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableRemoteAppCapsCheck not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DisableRemoteAppCapsCheck");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableRemoteAppCapsCheck not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DisableRemoteAppCapsCheck);
			}
		}
	}
	/// <summary>
	/// DisableThemes: a successful write invokes OnSettingChanged synchronously on the caller's
	/// thread before the setter returns.
	/// </summary>
	public unsafe bool DisableThemes {
		get {
			var key = GetKeyForName("FreeRDP_DisableThemes");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableThemes not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DisableThemes");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableThemes not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DisableThemes);
			}
		}
	}
	/// <summary>
	/// DisableWallpaper: a handler can re-read DisableWallpaper and see the new value, because the
	/// event is raised only after the native write returned true.
	/// </summary>
	public unsafe bool DisableWallpaper {
		get {
			var key = GetKeyForName("FreeRDP_DisableWallpaper");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableWallpaper not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DisableWallpaper");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DisableWallpaper not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DisableWallpaper);
			}
		}
	}
	/// <summary>
	/// DrawAllowColorSubsampling: same pattern for the Draw-prefixed group, which runs through
	/// DrawNineGridEnabled.
	/// </summary>
	public unsafe bool DrawAllowColorSubsampling {
		get {
			var key = GetKeyForName("FreeRDP_DrawAllowColorSubsampling");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawAllowColorSubsampling not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DrawAllowColorSubsampling");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawAllowColorSubsampling not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DrawAllowColorSubsampling);
			}
		}
	}
	/// <summary>
	/// DrawAllowDynamicColorFidelity: the wrapper adds no prefix of its own, so the literal must
	/// carry "FreeRDP_" itself.
	/// </summary>
	public unsafe bool DrawAllowDynamicColorFidelity {
		get {
			var key = GetKeyForName("FreeRDP_DrawAllowDynamicColorFidelity");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawAllowDynamicColorFidelity not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DrawAllowDynamicColorFidelity");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawAllowDynamicColorFidelity not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DrawAllowDynamicColorFidelity);
			}
		}
	}
	/// <summary>
	/// DrawAllowSkipAlpha: this wrapper sets no defaults, so a read before any write returns
	/// whatever the native settings already held.
	/// </summary>
	public unsafe bool DrawAllowSkipAlpha {
		get {
			var key = GetKeyForName("FreeRDP_DrawAllowSkipAlpha");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawAllowSkipAlpha not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DrawAllowSkipAlpha");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawAllowSkipAlpha not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DrawAllowSkipAlpha);
			}
		}
	}
	/// <summary>
	/// DrawGdiPlusCacheEnabled: this wrapper does not link it to DrawGdiPlusEnabled. Setting one
	/// here leaves the other as it was unless the native side changes it.
	/// </summary>
	public unsafe bool DrawGdiPlusCacheEnabled {
		get {
			var key = GetKeyForName("FreeRDP_DrawGdiPlusCacheEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawGdiPlusCacheEnabled not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DrawGdiPlusCacheEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawGdiPlusCacheEnabled not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DrawGdiPlusCacheEnabled);
			}
		}
	}
	/// <summary>
	/// DrawGdiPlusEnabled: each of the two GdiPlus properties raises its own Settings member on
	/// success.
	/// </summary>
	public unsafe bool DrawGdiPlusEnabled {
		get {
			var key = GetKeyForName("FreeRDP_DrawGdiPlusEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawGdiPlusEnabled not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DrawGdiPlusEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawGdiPlusEnabled not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DrawGdiPlusEnabled);
			}
		}
	}
	/// <summary>
	/// DrawNineGridEnabled: under the same event rule, a false native return leaves listeners
	/// unaware that a write was attempted.
	/// </summary>
	public unsafe bool DrawNineGridEnabled {
		get {
			var key = GetKeyForName("FreeRDP_DrawNineGridEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawNineGridEnabled not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DrawNineGridEnabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DrawNineGridEnabled not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DrawNineGridEnabled);
			}
		}
	}
	/// <summary>
	/// DumpRemoteFx: the setter throws only from the key check. A failure in the native call shows
	/// up only as a missing event.
	/// </summary>
	public unsafe bool DumpRemoteFx {
		get {
			var key = GetKeyForName("FreeRDP_DumpRemoteFx");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DumpRemoteFx not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DumpRemoteFx");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DumpRemoteFx not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DumpRemoteFx);
			}
		}
	}
	/// <summary>
	/// DynamicDaylightTimeDisabled: the disabled-sense naming is kept as is, and true goes straight
	/// to the native setter.
	/// </summary>
	public unsafe bool DynamicDaylightTimeDisabled {
		get {
			var key = GetKeyForName("FreeRDP_DynamicDaylightTimeDisabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DynamicDaylightTimeDisabled not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DynamicDaylightTimeDisabled");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DynamicDaylightTimeDisabled not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DynamicDaylightTimeDisabled);
			}
		}
	}
	/// <summary>
	/// DynamicResolutionUpdate: each assignment goes straight to the native settings at once; the
	/// wrapper neither defers nor batches writes.
	/// </summary>
	public unsafe bool DynamicResolutionUpdate {
		get {
			var key = GetKeyForName("FreeRDP_DynamicResolutionUpdate");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DynamicResolutionUpdate not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_DynamicResolutionUpdate");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_DynamicResolutionUpdate not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_DynamicResolutionUpdate);
			}
		}
	}
	/// <summary>
	/// EmbeddedWindow: handlers identify the change by the Settings enum member rather than by a
	/// string, so code that switches over Settings can route it.
	/// </summary>
	public unsafe bool EmbeddedWindow {
		get {
			var key = GetKeyForName("FreeRDP_EmbeddedWindow");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_EmbeddedWindow not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_EmbeddedWindow");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_EmbeddedWindow not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_EmbeddedWindow);
			}
		}
	}
	/// <summary>
	/// EnableWindowsKey ends the A-to-E bool group with the same lookup, negative-key guard, native
	/// read or write, and success-only event.
	/// </summary>
	public unsafe bool EnableWindowsKey {
		get {
			var key = GetKeyForName("FreeRDP_EnableWindowsKey");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_EnableWindowsKey not found");
			}

			var val = Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle),key);
			return val;
		}
		set {
			var key = GetKeyForName("FreeRDP_EnableWindowsKey");

			if (key.ToInt64() < 0) {
				throw new Exception("key FreeRDP_EnableWindowsKey not found");
			}

			var r = Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle),key, value);
			if (r) {
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_EnableWindowsKey);
			}
		}
	}
}
