/*
 * Maps string-valued settings of the native client onto .NET properties, each backed by a setting
 * name such as "FreeRDP_Domain". A get or set first turns that name into a numeric key with
 * GetKeyForName and throws if the key is negative. It then fetches the settings object from Handle
 * through Ffi.GetSettings and hands it to GetString or SetString. A setter raises
 * OnSettingChanged, passing the instance and the matching Settings member, only when SetString
 * returns true. Handle and OnSettingChanged are the state every property shares, and nothing is
 * cached between calls.
 */
using System;

namespace Daldevel.Rdp.Native
{
	/// <summary>
	/// RDP client implemented using FreeRDP. Uses FFI for interaction.
	/// </summary>
	// ReSharper disable once InconsistentNaming
	public partial class NativeRdp : IDisposable
	{
		/// <summary>
		/// Every property below follows this shape: resolve the name, reject a negative key, then
		/// read or write through the settings of the current Handle. Nothing is cached, so each get
		/// and each set pays for a fresh key lookup.
		/// </summary>
		public string AadServerHostname
		{
			get
			{
				var key = GetKeyForName("FreeRDP_AadServerHostname");
				// Only a negative key counts as missing. A lookup that yields 0 passes this test
				// and is used, while one that yields -1 gives ToInt64() == -1 and throws.
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AadServerHostname not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_AadServerHostname");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AadServerHostname not found");
				}

				// SetString's boolean decides notification. True raises OnSettingChanged; false
				// returns quietly with no exception, so a refused write shows only when the
				// property is read back.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					// Because of the null-conditional call, a write with no subscribers still
					// reaches the native settings; only the notification is skipped.
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_AadServerHostname);
				}
			}
		}

		public string AcceptedCert
		{
			get
			{
				// The literal passed to GetKeyForName and the Settings member raised in the setter
				// must name the same setting. Changing one alone would notify listeners about a
				// different setting from the one written.
				var key = GetKeyForName("FreeRDP_AcceptedCert");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AcceptedCert not found");
				}

				// The settings object is fetched from Handle on every read rather than stored, so
				// the result reflects what the native side holds at that moment.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_AcceptedCert");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AcceptedCert not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_AcceptedCert);
				}
			}
		}

		public string ActionScript
		{
			get
			{
				var key = GetKeyForName("FreeRDP_ActionScript");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ActionScript not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			// The key check runs before Ffi.GetSettings is called. A missing key therefore throws
			// without touching the native settings and without raising an event.
			set
			{
				var key = GetKeyForName("FreeRDP_ActionScript");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ActionScript not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_ActionScript);
				}
			}
		}

		public string AllowedTlsCiphers
		{
			get
			{
				// Getter and setter each resolve the key on their own, and neither relies on the
				// other having run first.
				var key = GetKeyForName("FreeRDP_AllowedTlsCiphers");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AllowedTlsCiphers not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_AllowedTlsCiphers");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AllowedTlsCiphers not found");
				}

				// value goes straight to SetString with no trimming or null check here. Whatever
				// SetString does with an empty or null string decides the outcome and whether the
				// event fires.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_AllowedTlsCiphers);
				}
			}
		}

		public string AlternateShell
		{
			get
			{
				var key = GetKeyForName("FreeRDP_AlternateShell");
				if (key.ToInt64() < 0)
				{
					// The exception is the base Exception type, and its message names the setting.
					// That message is the only thing telling a caller which property failed.
					throw new Exception("key FreeRDP_AlternateShell not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_AlternateShell");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AlternateShell not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_AlternateShell);
				}
			}
		}

		public string AssistanceFile
		{
			get
			{
				var key = GetKeyForName("FreeRDP_AssistanceFile");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AssistanceFile not found");
				}

				// Reading raises no event and changes nothing; only the setter can trigger
				// OnSettingChanged.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_AssistanceFile");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AssistanceFile not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_AssistanceFile);
				}
			}
		}

		public string AuthenticationPackageList
		{
			get
			{
				var key = GetKeyForName("FreeRDP_AuthenticationPackageList");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AuthenticationPackageList not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_AuthenticationPackageList");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AuthenticationPackageList not found");
				}

				// Each call reads Handle at that moment, so if Handle is replaced between a get
				// and a set, the two address different native settings.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_AuthenticationPackageList);
				}
			}
		}

		public string AuthenticationServiceClass
		{
			get
			{
				var key = GetKeyForName("FreeRDP_AuthenticationServiceClass");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AuthenticationServiceClass not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_AuthenticationServiceClass");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_AuthenticationServiceClass not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					// Subscribers receive the enum member, not the new value. A handler that needs
					// the value must read this property again, which repeats the key lookup.
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_AuthenticationServiceClass);
				}
			}
		}

		public string BitmapCachePersistFile
		{
			get
			{
				// Reading can throw as well as writing. Code that walks all properties, for
				// example to save or display them, has to expect an exception from any getter
				// whose key lookup fails.
				var key = GetKeyForName("FreeRDP_BitmapCachePersistFile");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_BitmapCachePersistFile not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_BitmapCachePersistFile");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_BitmapCachePersistFile not found");
				}

				// The write happens before the event, so a handler that reads CardName, or this
				// property, during the notification sees the value just stored.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_BitmapCachePersistFile);
				}
			}
		}

		public string CardName
		{
			get
			{
				var key = GetKeyForName("FreeRDP_CardName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_CardName not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_CardName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_CardName not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					// The event is invoked synchronously on the setter's thread. If a handler
					// throws, the exception leaves the setter after the native value has already
					// changed.
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_CardName);
				}
			}
		}

		public string CertificateAcceptedFingerprints
		{
			get
			{
				// The name string is rebuilt into a key on each access. A caller that sets this in
				// a loop repeats the lookup every time.
				var key = GetKeyForName("FreeRDP_CertificateAcceptedFingerprints");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_CertificateAcceptedFingerprints not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_CertificateAcceptedFingerprints");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_CertificateAcceptedFingerprints not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					// With several subscribers, the multicast delegate calls them in subscription
					// order, each with the same sender and Settings member.
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_CertificateAcceptedFingerprints);
				}
			}
		}

		public string CertificateName
		{
			get
			{
				// A key of 0 or any positive number is accepted without further range checks; the
				// only rejection is the sign test below.
				var key = GetKeyForName("FreeRDP_CertificateName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_CertificateName not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_CertificateName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_CertificateName not found");
				}

				// Setting the same text twice raises the event twice if SetString returns true
				// both times. No comparison with the old value is made here.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_CertificateName);
				}
			}
		}

		public string ClientAddress
		{
			get
			{
				// The key lookup uses the same literal in getter and setter. A typo in only one of
				// them would make reads and writes fail differently.
				var key = GetKeyForName("FreeRDP_ClientAddress");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ClientAddress not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_ClientAddress");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ClientAddress not found");
				}

				// The setter returns nothing, so a false from SetString is dropped; callers that
				// must know the write took effect have to read ClientAddress back.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_ClientAddress);
				}
			}
		}

		public string ClientDir
		{
			get
			{
				var key = GetKeyForName("FreeRDP_ClientDir");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ClientDir not found");
				}

				// Whatever GetString returns is passed to the caller as is, with no conversion or
				// default applied here.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_ClientDir");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ClientDir not found");
				}

				// Nothing here locks. Two threads setting ClientDir each do their own lookup and
				// write, and the final value and event order are not controlled by this code.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_ClientDir);
				}
			}
		}

		public string ClientHostname
		{
			get
			{
				var key = GetKeyForName("FreeRDP_ClientHostname");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ClientHostname not found");
				}

				// The getter does not check Handle itself; whether a read succeeds depends on what
				// Ffi.GetSettings and GetString do with the current handle.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_ClientHostname");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ClientHostname not found");
				}

				// The sender passed to the event is this instance, so one handler attached to
				// several clients can still tell which one changed.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_ClientHostname);
				}
			}
		}

		public string ClientProductId
		{
			get
			{
				var key = GetKeyForName("FreeRDP_ClientProductId");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ClientProductId not found");
				}

				// Like every getter here, this reads the live native value and never keeps a copy
				// on the .NET side.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_ClientProductId");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ClientProductId not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_ClientProductId);
				}
			}
		}

		public string ClipboardUseSelection
		{
			get
			{
				var key = GetKeyForName("FreeRDP_ClipboardUseSelection");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ClipboardUseSelection not found");
				}

				// Although the name reads like a flag, the property is a string like the rest; any
				// text, including "0" or "1", goes unchanged to SetString.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_ClipboardUseSelection");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ClipboardUseSelection not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_ClipboardUseSelection);
				}
			}
		}

		public string ComputerName
		{
			get
			{
				// Lookup failure and read failure surface differently: a negative key throws here,
				// while the outcome of a failed read depends on GetString.
				var key = GetKeyForName("FreeRDP_ComputerName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ComputerName not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_ComputerName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ComputerName not found");
				}

				// The event fires only after SetString reports success, so listeners never hear
				// about a ComputerName write that SetString refused.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_ComputerName);
				}
			}
		}

		public string ConfigPath
		{
			get
			{
				// The path is stored as plain text. No existence check, normalisation or separator
				// handling happens before it reaches the native settings.
				var key = GetKeyForName("FreeRDP_ConfigPath");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ConfigPath not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_ConfigPath");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ConfigPath not found");
				}

				// The steps run in a fixed order: key lookup, settings fetch, SetString, then the
				// event. Moving the event earlier would let handlers see the old value.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_ConfigPath);
				}
			}
		}

		public string ConnectionFile
		{
			get
			{
				var key = GetKeyForName("FreeRDP_ConnectionFile");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ConnectionFile not found");
				}

				// Reads have no side effects, so this getter can be called repeatedly without
				// raising OnSettingChanged.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_ConnectionFile");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ConnectionFile not found");
				}

				// The event carries Settings.FreeRDP_ConnectionFile, whose name mirrors the key
				// literal above. Listeners that switch on the enum rely on that pairing.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_ConnectionFile);
				}
			}
		}

		public string ContainerName
		{
			get
			{
				// The guard below is the same sign test used everywhere in this class: keys below
				// zero throw, and everything else is handed to the native calls.
				var key = GetKeyForName("FreeRDP_ContainerName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ContainerName not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_ContainerName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_ContainerName not found");
				}

				// If SetString returns false the property stays silent, so a later read shows the
				// earlier ContainerName value or whatever the native side kept.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_ContainerName);
				}
			}
		}

		public string CspName
		{
			get
			{
				// Each access resolves the key, which makes CspName independent of the order in
				// which other properties are read or written.
				var key = GetKeyForName("FreeRDP_CspName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_CspName not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_CspName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_CspName not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					// Handlers are invoked with the member for this one setting, never a batch, so
					// updating several properties raises one event per successful write.
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_CspName);
				}
			}
		}

		public string CurrentPath
		{
			get
			{
				// An exception from this getter means the key lookup failed, not that the stored
				// path is empty.
				var key = GetKeyForName("FreeRDP_CurrentPath");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_CurrentPath not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_CurrentPath");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_CurrentPath not found");
				}

				// The path text is passed on unchanged; relative and absolute forms are treated
				// alike by this code.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_CurrentPath);
				}
			}
		}

		public string Domain
		{
			get
			{
				// The Domain value is read from the native settings on demand, so changes made
				// natively show up on the next read.
				var key = GetKeyForName("FreeRDP_Domain");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_Domain not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_Domain");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_Domain not found");
				}

				// Writing an empty Domain goes through the same path as any other value; whether
				// it counts as success is left to SetString.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_Domain);
				}
			}
		}

		public string DrivesToRedirect
		{
			get
			{
				// The redirect list is handled as one opaque string. No splitting, parsing or
				// validation of its parts happens here.
				var key = GetKeyForName("FreeRDP_DrivesToRedirect");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_DrivesToRedirect not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_DrivesToRedirect");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_DrivesToRedirect not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					// One event is raised for the whole string, even if the write changes several
					// entries inside it.
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_DrivesToRedirect);
				}
			}
		}

		public string DumpRemoteFxFile
		{
			get
			{
				// The missing-key test precedes the native read, so a missing key never reaches
				// GetString.
				var key = GetKeyForName("FreeRDP_DumpRemoteFxFile");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_DumpRemoteFxFile not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_DumpRemoteFxFile");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_DumpRemoteFxFile not found");
				}

				// The value goes to SetString unchecked; the file is neither opened nor created
				// here.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_DumpRemoteFxFile);
				}
			}
		}

		public string DynamicDSTTimeZoneKeyName
		{
			get
			{
				var key = GetKeyForName("FreeRDP_DynamicDSTTimeZoneKeyName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_DynamicDSTTimeZoneKeyName not found");
				}

				// The time zone key name is returned exactly as GetString yields it, with no
				// mapping to .NET TimeZoneInfo.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_DynamicDSTTimeZoneKeyName");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_DynamicDSTTimeZoneKeyName not found");
				}

				// This write follows the same rule as the others: the event fires only on a true
				// result.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_DynamicDSTTimeZoneKeyName);
				}
			}
		}

		public string GatewayAcceptedCert
		{
			get
			{
				// This setting and AcceptedCert are separate keys, looked up and written
				// independently; setting one never changes the other here.
				var key = GetKeyForName("FreeRDP_GatewayAcceptedCert");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAcceptedCert not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAcceptedCert");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAcceptedCert not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAcceptedCert);
				}
			}
		}

		public string GatewayAccessToken
		{
			get
			{
				// The token moves through GetString and SetString like any other text; this code
				// applies no masking or extra handling.
				var key = GetKeyForName("FreeRDP_GatewayAccessToken");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAccessToken not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAccessToken");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAccessToken not found");
				}

				// Subscribers are told that FreeRDP_GatewayAccessToken changed, but the token
				// itself is not passed in the event.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAccessToken);
				}
			}
		}

		public string GatewayAvdAadtenantid
		{
			get
			{
				// The key literal keeps the mixed casing used by the property and the Settings
				// member, and all three must stay aligned.
				var key = GetKeyForName("FreeRDP_GatewayAvdAadtenantid");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdAadtenantid not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdAadtenantid");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdAadtenantid not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdAadtenantid);
				}
			}
		}

		public string GatewayAvdAccessAadFormat
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdAccessAadFormat");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdAccessAadFormat not found");
				}

				// The format string is returned unchanged; no placeholder substitution happens in
				// this getter.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdAccessAadFormat");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdAccessAadFormat not found");
				}

				// A true result from SetString is the only condition for the event, whatever the
				// format text contains.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdAccessAadFormat);
				}
			}
		}

		public string GatewayAvdAccessTokenFormat
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdAccessTokenFormat");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdAccessTokenFormat not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdAccessTokenFormat");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdAccessTokenFormat not found");
				}

				// The failure paths match the other properties: a missing key throws before
				// writing, and a false result stays silent.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdAccessTokenFormat);
				}
			}
		}

		public string GatewayAvdActivityhint
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdActivityhint");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdActivityhint not found");
				}

				// The getter holds nothing between calls, so two reads can differ if native code
				// changes the value in between.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdActivityhint");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdActivityhint not found");
				}

				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdActivityhint);
				}
			}
		}

		public string GatewayAvdArmpath
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdArmpath");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdArmpath not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdArmpath");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdArmpath not found");
				}

				// Path text is written exactly as given, with no joining or escaping done here.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdArmpath);
				}
			}
		}

		public string GatewayAvdClientID
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdClientID");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdClientID not found");
				}

				// A negative key throws; a key of 0 would be read normally.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdClientID");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdClientID not found");
				}

				// The event sender is this instance, and the argument is
				// Settings.FreeRDP_GatewayAvdClientID, matching the literal above.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdClientID);
				}
			}
		}

		public string GatewayAvdDiagnosticserviceurl
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdDiagnosticserviceurl");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdDiagnosticserviceurl not found");
				}

				// The URL string is not parsed into a Uri or validated; it is returned as text.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdDiagnosticserviceurl");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdDiagnosticserviceurl not found");
				}

				// Nothing checks that value forms a valid URL before SetString receives it.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdDiagnosticserviceurl);
				}
			}
		}

		public string GatewayAvdGeo
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdGeo");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdGeo not found");
				}

				// The value is a plain string, read live from the native settings of the current
				// Handle.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdGeo");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdGeo not found");
				}

				// As elsewhere, an unchanged value may still raise the event; only SetString's
				// result decides.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdGeo);
				}
			}
		}

		public string GatewayAvdHubdiscoverygeourl
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdHubdiscoverygeourl");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdHubdiscoverygeourl not found");
				}

				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdHubdiscoverygeourl");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdHubdiscoverygeourl not found");
				}

				// Writing this URL raises a single event for this key and does not touch any other
				// gateway setting.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdHubdiscoverygeourl);
				}
			}
		}

		public string GatewayAvdScope
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdScope");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdScope not found");
				}

				// Multiple scopes, if any, stay in one string; nothing here splits them.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdScope");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdScope not found");
				}

				// The event follows the write, so handlers that read GatewayAvdScope see the new
				// text.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdScope);
				}
			}
		}

		public string GatewayAvdWvdEndpointPool
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdWvdEndpointPool");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdWvdEndpointPool not found");
				}

				// Reads go through the same key check as every property above, so a missing key
				// throws here too.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAvdWvdEndpointPool");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAvdWvdEndpointPool not found");
				}

				// When SetString returns false, the setter ends with no event and no exception.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdWvdEndpointPool);
				}
			}
		}

		public string GatewayAzureActiveDirectory
		{
			get
			{
				var key = GetKeyForName("FreeRDP_GatewayAzureActiveDirectory");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAzureActiveDirectory not found");
				}

				// This is the last property of the same pattern; its reads resolve the key and
				// query the live settings each time.
				return GetString(Ffi.GetSettings(Handle), key);
			}
			set
			{
				var key = GetKeyForName("FreeRDP_GatewayAzureActiveDirectory");
				if (key.ToInt64() < 0)
				{
					throw new Exception("key FreeRDP_GatewayAzureActiveDirectory not found");
				}

				// Once SetString has succeeded and the event is raised, the native value has
				// already changed. A handler exception cannot undo the write.
				if (SetString(Ffi.GetSettings(this.Handle), key, value))
				{
					OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAzureActiveDirectory);
				}
			}
		}
	}
}
