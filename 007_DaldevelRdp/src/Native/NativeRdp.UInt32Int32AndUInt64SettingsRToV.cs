/*
 * Maps each named native connection setting onto a typed property: uint settings use the unsigned
 * 32-bit native accessors, int settings the signed 32-bit ones, and ulong settings the 64-bit
 * ones. Every getter and setter resolves the setting's key from its name through GetKeyForName and
 * throws if that key is negative. It then fetches the settings object from Handle through
 * Ffi.GetSettings and calls the matching native get or set function. A setter raises
 * OnSettingChanged with the matching Settings member only when the native setter returns true, so
 * a failed write raises neither an exception nor an event.
 */
using System;

namespace Daldevel.Rdp.Native;

public partial class NativeRdp : IDisposable
{
	/// <summary>
	/// Each property repeats the same steps. Nothing is cached: the key is looked up again and the
	/// settings are fetched from Handle again on every get and every set.
	/// </summary>
	public uint RemoteApplicationSupportLevel
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_RemoteApplicationSupportLevel");

			// A failed lookup such as -1 gives ToInt64() = -1, which is below 0, so the accessor
			// stops here before any native call. Zero and positive keys pass on to the native
			// functions.
			if (key.ToInt64() < 0)
			{
				// The message reuses the name string that was looked up, so it names the missing
				// setting. Getters throw too, which means merely reading the property fails when
				// the key is absent.
				throw new Exception("key FreeRDP_RemoteApplicationSupportLevel not found");
			}

			// Settings are fetched from Handle at each read instead of being held in a field, so
			// the result is whatever the native settings hold at the moment of the call.
			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_RemoteApplicationSupportLevel");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteApplicationSupportLevel not found");
			}

			// The key check comes before the settings are touched, so a missing key never reaches
			// the native setter. If the setter returns false, the property returns normally and
			// nothing signals the rejection; only reading the value back shows whether it was
			// stored.
			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				// Because the call is null-conditional, a write with no subscribers is still
				// stored natively. The argument is the Settings member whose name matches the
				// looked-up key, which lets one handler serve every property.
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteApplicationSupportLevel);
			}
		}
	}

	/// <summary>
	/// The value is a raw uint. Any bit pattern from 0 to uint.MaxValue reaches the native setter
	/// unchanged, with no masking or validation in this wrapper.
	/// </summary>
	public uint RemoteApplicationSupportMask
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_RemoteApplicationSupportMask");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteApplicationSupportMask not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_RemoteApplicationSupportMask");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteApplicationSupportMask not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteApplicationSupportMask);
			}
		}
	}

	/// <summary>
	/// The setter replaces the whole flags word. To add or clear a single bit, read the property,
	/// combine the bits, and write the result back; assigning just the new bit drops the others.
	/// </summary>
	public uint RemoteFxCaptureFlags
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_RemoteFxCaptureFlags");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteFxCaptureFlags not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_RemoteFxCaptureFlags");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteFxCaptureFlags not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteFxCaptureFlags);
			}
		}
	}

	/// <summary>
	/// Both the getter and the setter touch only this one key. Changing the id here leaves
	/// RemoteFxCodecMode and RemoteFxRlgrMode as they were.
	/// </summary>
	public uint RemoteFxCodecId
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_RemoteFxCodecId");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteFxCodecId not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_RemoteFxCodecId");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteFxCodecId not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteFxCodecId);
			}
		}
	}

	/// <summary>
	/// Each successful write raises one event. Writing the same value twice raises two events if
	/// the native setter returns true both times, because no comparison with the old value is made.
	/// </summary>
	public uint RemoteFxCodecMode
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_RemoteFxCodecMode");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteFxCodecMode not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_RemoteFxCodecMode");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteFxCodecMode not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteFxCodecMode);
			}
		}
	}

	public uint RemoteFxRlgrMode
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_RemoteFxRlgrMode");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteFxRlgrMode not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_RemoteFxRlgrMode");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteFxRlgrMode not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteFxRlgrMode);
			}
		}
	}

	public uint RemoteWndSupportLevel
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_RemoteWndSupportLevel");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteWndSupportLevel not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_RemoteWndSupportLevel");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RemoteWndSupportLevel not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteWndSupportLevel);
			}
		}
	}

	/// <summary>
	/// Writing RequestedProtocols does not update SelectedProtocol, and the reverse is also true.
	/// Each property reads and writes only its own key, so any link between the two is left to the
	/// native library or the caller.
	/// </summary>
	public uint RequestedProtocols
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_RequestedProtocols");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RequestedProtocols not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_RequestedProtocols");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_RequestedProtocols not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_RequestedProtocols);
			}
		}
	}

	/// <summary>
	/// Reading this property returns the stored uint as is. The getter never raises
	/// OnSettingChanged, so a value changed on the native side produces no notification here.
	/// </summary>
	public uint SelectedProtocol
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_SelectedProtocol");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_SelectedProtocol not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_SelectedProtocol");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_SelectedProtocol not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_SelectedProtocol);
			}
		}
	}

	/// <summary>
	/// Only the stored number changes. The setter does not touch any other key, so the length and
	/// whatever data it describes are not kept in step by this property.
	/// </summary>
	public uint ServerCertificateLength
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_ServerCertificateLength");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ServerCertificateLength not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_ServerCertificateLength");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ServerCertificateLength not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_ServerCertificateLength);
			}
		}
	}

	public uint ServerLicenseProductIssuersCount
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_ServerLicenseProductIssuersCount");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ServerLicenseProductIssuersCount not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_ServerLicenseProductIssuersCount");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ServerLicenseProductIssuersCount not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_ServerLicenseProductIssuersCount);
			}
		}
	}

	public uint ServerLicenseProductVersion
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_ServerLicenseProductVersion");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ServerLicenseProductVersion not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_ServerLicenseProductVersion");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ServerLicenseProductVersion not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_ServerLicenseProductVersion);
			}
		}
	}

	/// <summary>
	/// The value is not limited to a port range. For example, 70000 reaches the native setter
	/// unchanged, and only that setter's return value decides whether OnSettingChanged fires.
	/// </summary>
	public uint ServerPort
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_ServerPort");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ServerPort not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_ServerPort");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ServerPort not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_ServerPort);
			}
		}
	}

	public uint ServerRandomLength
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_ServerRandomLength");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ServerRandomLength not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_ServerRandomLength");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ServerRandomLength not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_ServerRandomLength);
			}
		}
	}

	public uint ShareId
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_ShareId");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ShareId not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_ShareId");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ShareId not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_ShareId);
			}
		}
	}

	/// <summary>
	/// Setting a size takes two writes, width then height, and each success raises its own event. A
	/// handler that runs after the first write sees the new width alongside the old height.
	/// </summary>
	public uint SmartSizingHeight
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_SmartSizingHeight");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_SmartSizingHeight not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_SmartSizingHeight");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_SmartSizingHeight not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_SmartSizingHeight);
			}
		}
	}

	public uint SmartSizingWidth
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_SmartSizingWidth");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_SmartSizingWidth not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_SmartSizingWidth");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_SmartSizingWidth not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_SmartSizingWidth);
			}
		}
	}

	/// <summary>
	/// The array size and the count are separate keys. Writing one leaves the other untouched, so a
	/// caller that changes both performs two writes and receives up to two notifications.
	/// </summary>
	public uint StaticChannelArraySize
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_StaticChannelArraySize");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_StaticChannelArraySize not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_StaticChannelArraySize");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_StaticChannelArraySize not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_StaticChannelArraySize);
			}
		}
	}

	public uint StaticChannelCount
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_StaticChannelCount");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_StaticChannelCount not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_StaticChannelCount");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_StaticChannelCount not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_StaticChannelCount);
			}
		}
	}

	public uint SurfaceCommandsSupported
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_SurfaceCommandsSupported");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_SurfaceCommandsSupported not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_SurfaceCommandsSupported");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_SurfaceCommandsSupported not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_SurfaceCommandsSupported);
			}
		}
	}

	public uint TargetNetAddressCount
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_TargetNetAddressCount");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TargetNetAddressCount not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_TargetNetAddressCount");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TargetNetAddressCount not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_TargetNetAddressCount);
			}
		}
	}

	/// <summary>
	/// The uint is passed through without interpretation. Zero is sent to the native setter like
	/// any other value, and this wrapper assigns no unit or special meaning to it.
	/// </summary>
	public uint TcpAckTimeout
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_TcpAckTimeout");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TcpAckTimeout not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_TcpAckTimeout");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TcpAckTimeout not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_TcpAckTimeout);
			}
		}
	}

	public uint TcpConnectTimeout
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_TcpConnectTimeout");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TcpConnectTimeout not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_TcpConnectTimeout");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TcpConnectTimeout not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_TcpConnectTimeout);
			}
		}
	}

	/// <summary>
	/// TcpKeepAliveDelay, TcpKeepAliveInterval and TcpKeepAliveRetries are three independent keys.
	/// Configuring keep-alive fully means three property writes and up to three OnSettingChanged
	/// events, each carrying its own Settings member.
	/// </summary>
	public uint TcpKeepAliveDelay
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_TcpKeepAliveDelay");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TcpKeepAliveDelay not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_TcpKeepAliveDelay");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TcpKeepAliveDelay not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_TcpKeepAliveDelay);
			}
		}
	}

	public uint TcpKeepAliveInterval
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_TcpKeepAliveInterval");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TcpKeepAliveInterval not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_TcpKeepAliveInterval");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TcpKeepAliveInterval not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_TcpKeepAliveInterval);
			}
		}
	}

	public uint TcpKeepAliveRetries
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_TcpKeepAliveRetries");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TcpKeepAliveRetries not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_TcpKeepAliveRetries");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TcpKeepAliveRetries not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_TcpKeepAliveRetries);
			}
		}
	}

	/// <summary>
	/// The setter replaces the whole flags word, as with the other flags properties. Read, combine,
	/// then write back to keep the bits that are already set.
	/// </summary>
	public uint ThreadingFlags
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_ThreadingFlags");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ThreadingFlags not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_ThreadingFlags");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ThreadingFlags not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_ThreadingFlags);
			}
		}
	}

	/// <summary>
	/// The level is stored exactly as given. Any uint reaches the native setter, and a value it
	/// rejects leaves the previous level in place with no event.
	/// </summary>
	public uint TlsSecLevel
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_TlsSecLevel");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TlsSecLevel not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_TlsSecLevel");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_TlsSecLevel not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_TlsSecLevel);
			}
		}
	}

	/// <summary>
	/// The getter and the setter each look up the key, so a read followed by a write performs two
	/// lookups and two settings fetches on Handle.
	/// </summary>
	public uint VCChunkSize
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_VCChunkSize");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_VCChunkSize not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_VCChunkSize");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_VCChunkSize not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_VCChunkSize);
			}
		}
	}

	/// <summary>
	/// The value goes through the same uint32 path as VCChunkSize but under its own key. Writing
	/// one of the two never changes the other.
	/// </summary>
	public uint VCFlags
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_VCFlags");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_VCFlags not found");
			}

			return Ffi.freerdp_settings_get_uint32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_VCFlags");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_VCFlags not found");
			}

			if (Ffi.freerdp_settings_set_uint32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_VCFlags);
			}
		}
	}

	/// <summary>
	/// This property switches to the signed 32-bit accessors. A negative shift such as -100 is
	/// stored as -100 rather than being read as a large unsigned number, as it would be through the
	/// uint32 functions.
	/// </summary>
	public int MonitorLocalShiftX
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_MonitorLocalShiftX");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_MonitorLocalShiftX not found");
			}

			return Ffi.freerdp_settings_get_int32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_MonitorLocalShiftX");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_MonitorLocalShiftX not found");
			}

			// The int32 setter follows the same rule as the unsigned one: the event fires only on
			// a true result, and the argument names this setting.
			if (Ffi.freerdp_settings_set_int32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_MonitorLocalShiftX);
			}
		}
	}

	public int MonitorLocalShiftY
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_MonitorLocalShiftY");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_MonitorLocalShiftY not found");
			}

			return Ffi.freerdp_settings_get_int32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_MonitorLocalShiftY");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_MonitorLocalShiftY not found");
			}

			if (Ffi.freerdp_settings_set_int32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_MonitorLocalShiftY);
			}
		}
	}

	/// <summary>
	/// Pan values are signed ints, so negative offsets pass through unchanged. XPan and YPan are
	/// separate keys and each raises its own event.
	/// </summary>
	public int XPan
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_XPan");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_XPan not found");
			}

			return Ffi.freerdp_settings_get_int32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_XPan");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_XPan not found");
			}

			if (Ffi.freerdp_settings_set_int32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_XPan);
			}
		}
	}

	public int YPan
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_YPan");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_YPan not found");
			}

			return Ffi.freerdp_settings_get_int32(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_YPan");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_YPan not found");
			}

			if (Ffi.freerdp_settings_set_int32(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_YPan);
			}
		}
	}

	/// <summary>
	/// The 64-bit accessors keep values wider than 32 bits. For example, 4294967296 (uint.MaxValue
	/// + 1) is stored and read back whole instead of wrapping to 0.
	/// </summary>
	public ulong MonitorOverrideFlags
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_MonitorOverrideFlags");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_MonitorOverrideFlags not found");
			}

			// The getter returns the full ulong from the native settings. Callers that store the
			// result in a uint or int lose the upper bits themselves.
			return Ffi.freerdp_settings_get_uint64(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_MonitorOverrideFlags");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_MonitorOverrideFlags not found");
			}

			if (Ffi.freerdp_settings_set_uint64(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_MonitorOverrideFlags);
			}
		}
	}

	/// <summary>
	/// The id is held as a ulong and passed to the native settings unchanged. This wrapper neither
	/// checks nor converts the value, and zero is stored like any other number.
	/// </summary>
	public ulong ParentWindowId
	{
		get
		{
			nint key = GetKeyForName("FreeRDP_ParentWindowId");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ParentWindowId not found");
			}

			return Ffi.freerdp_settings_get_uint64(Ffi.GetSettings(Handle), key);
		}

		set
		{
			nint key = GetKeyForName("FreeRDP_ParentWindowId");

			if (key.ToInt64() < 0)
			{
				throw new Exception("key FreeRDP_ParentWindowId not found");
			}

			// A successful 64-bit write raises OnSettingChanged once with
			// Settings.FreeRDP_ParentWindowId. A rejected write changes nothing visible from here.
			if (Ffi.freerdp_settings_set_uint64(Ffi.GetSettings(Handle), key, value))
			{
				OnSettingChanged?.Invoke(this, Settings.FreeRDP_ParentWindowId);
			}
		}
	}
}
