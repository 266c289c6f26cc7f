/*
 * Exposes a block of FreeRDP string and pointer settings as properties of the partial NativeRdp
 * class. Each accessor follows the same steps: it resolves the setting's key from its name with
 * GetKeyForName, throws if that key is negative, fetches the native settings object from
 * Ffi.GetSettings using this.Handle, and then reads or writes the value. String values go through
 * GetString and SetString. Pointer values go through the Ffi freerdp_settings pointer calls, and
 * their getters pair each pointer with a companion length setting. Setters raise OnSettingChanged
 * with the matching Settings member only when the native write reports success. Nothing is cached,
 * so every access repeats the key lookup and the settings fetch against the current handle.
 */
using Daldevel.Rdp.Native;
using System;


namespace Daldevel.Rdp.Native
{
    public partial class NativeRdp: IDisposable
    {
        /// <summary>
        /// Gets or sets the remote RDP application icon.
        /// </summary>
      public string RemoteApplicationIcon
      {
        // Reads the remote application icon string by resolving the key, fetching the settings
        // object from the handle and handing both to GetString; nothing is kept between calls.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteApplicationIcon");
            // GetKeyForName reports an unknown name with a negative value, and ToInt64 keeps that
            // sign on both 32-bit and 64-bit processes; for example, a result of -1 compares as -1
            // and throws here.
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteApplicationIcon not found");
            }

            // The settings object is fetched only after the key check passes, so a missing key
            // throws before the handle is touched.
            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the icon string, using the same key check and settings fetch as the getter.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteApplicationIcon");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteApplicationIcon not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            // When SetString returns false, the setter neither throws nor raises the event, so
            // callers get no signal that the value was not stored.
            if (success)
            {
                // The null-conditional call makes the event optional; with no subscribers, a
                // successful write simply completes.
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteApplicationIcon);
            }
        }
      }

        /// <summary>
        /// Gets or sets the RDP application name.
        /// </summary>
      public string RemoteApplicationName
      {
        // Reads the application name using the same lookup, fetch and GetString sequence as the
        // other string getters.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteApplicationName");
            if (key.ToInt64() < 0)
            {
                // This is a plain Exception, so a missing key cannot be caught by a narrower type;
                // only the message names the key.
                throw new Exception("key FreeRDP_RemoteApplicationName not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Stores the application name and notifies listeners only on success.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteApplicationName");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteApplicationName not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                // The event argument is the Settings member with the same name as the key string,
                // which lets subscribers tell which setting changed; the string and the member
                // must be edited together.
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteApplicationName);
            }
        }
      }

        /// <summary>
        /// Gets or sets the RDP application program.
        /// </summary>
      public string RemoteApplicationProgram
      {
        // Reads the application program string; the key name is looked up again on every access,
        // with no cached key.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteApplicationProgram");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteApplicationProgram not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the application program string through SetString.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteApplicationProgram");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteApplicationProgram not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            // The write goes straight to the native settings object returned for this handle, so
            // it affects whatever session state that object backs.
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteApplicationProgram);
            }
        }
      }

        /// <summary>
        /// Gets or sets the remote RDP application working directory.
        /// </summary>
      public string RemoteApplicationWorkingDir
      {
        // Reads the application working directory, resolving the key before the settings object is
        // fetched.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteApplicationWorkingDir");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteApplicationWorkingDir not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the working directory; a missing key throws before any native write is attempted.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteApplicationWorkingDir");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteApplicationWorkingDir not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteApplicationWorkingDir);
            }
        }
      }

        /// <summary>
        /// Gets or sets the Remote Assistance pass stub string.
        /// </summary>
      public string RemoteAssistancePassStub
      {
        // Reads the Remote Assistance pass stub through the shared lookup, fetch and GetString
        // steps.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteAssistancePassStub");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteAssistancePassStub not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the pass stub; success decides whether OnSettingChanged fires.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteAssistancePassStub");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteAssistancePassStub not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteAssistancePassStub);
            }
        }
      }

        /// <summary>
        /// Gets or sets the Remote Assistance password string.
        /// </summary>
      public string RemoteAssistancePassword
      {
        // Reads the Remote Assistance password string in the same way as the other string
        // settings; GetString produces the returned value.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteAssistancePassword");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteAssistancePassword not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the password string; the value is passed to SetString unchanged, with no checking
        // in this setter.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteAssistancePassword");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteAssistancePassword not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                // The notification carries only the Settings identifier, not the new value, so
                // subscribers must read the property again to see the value.
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteAssistancePassword);
            }
        }
      }

        /// <summary>
        /// Gets or sets the Remote Assistance RCTicket.
        /// </summary>
      public string RemoteAssistanceRCTicket
      {
        // Reads the Remote Assistance RCTicket string through the same key lookup and settings
        // fetch.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteAssistanceRCTicket");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteAssistanceRCTicket not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the RCTicket string and notifies listeners on success.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteAssistanceRCTicket");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteAssistanceRCTicket not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteAssistanceRCTicket);
            }
        }
      }

        /// <summary>
        /// Gets or sets the Remote Assistance SessionID.
        /// </summary>
      public string RemoteAssistanceSessionId
      {
        // Reads the Remote Assistance session id string.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteAssistanceSessionId");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteAssistanceSessionId not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the session id; a false result from SetString is dropped without an error.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_RemoteAssistanceSessionId");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_RemoteAssistanceSessionId not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_RemoteAssistanceSessionId);
            }
        }
      }

        /// <summary>
        /// Gets or sets the name of the RDP server.
        /// </summary>
      public string ServerHostname
      {
        // Reads the server hostname; each call fetches the settings object again, so it always
        // reflects the current native value.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_ServerHostname");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ServerHostname not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the server hostname; the native write is the only place the value is stored.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_ServerHostname");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ServerHostname not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                // Raised after the native write, so a handler that reads ServerHostname back sees
                // the new value.
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_ServerHostname);
            }
        }
      }

        /// <summary>
        /// Gets or sets the RDP server company name.
        /// </summary>
      public string ServerLicenseCompanyName
      {
        // Reads the server license company name string.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_ServerLicenseCompanyName");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ServerLicenseCompanyName not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the server license company name through SetString.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_ServerLicenseCompanyName");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ServerLicenseCompanyName not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_ServerLicenseCompanyName);
            }
        }
      }

        /// <summary>
        /// Gets or sets the RDP server product name.
        /// </summary>
      public string ServerLicenseProductName
      {
        // Reads the server license product name string.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_ServerLicenseProductName");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ServerLicenseProductName not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the server license product name, with the usual missing-key exception and
        // success-gated event.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_ServerLicenseProductName");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ServerLicenseProductName not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_ServerLicenseProductName);
            }
        }
      }

        /// <summary>
        /// Gets or sets the shell working directory.
        /// </summary>
      public string ShellWorkingDirectory
      {
        // Reads the shell working directory string.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_ShellWorkingDirectory");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ShellWorkingDirectory not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the shell working directory string.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_ShellWorkingDirectory");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ShellWorkingDirectory not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_ShellWorkingDirectory);
            }
        }
      }

        /// <summary>
        /// Gets or sets the smartcard certificate (in PEM format).
        /// </summary>
      public string SmartcardCertificate
      {
        // Reads the smartcard certificate string; the getter returns whatever text GetString gives
        // back, with no format check here.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_SmartcardCertificate");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SmartcardCertificate not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the smartcard certificate; this setter does not validate the format, and the
        // value goes to SetString as given.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_SmartcardCertificate");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SmartcardCertificate not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SmartcardCertificate);
            }
        }
      }

        /// <summary>
        /// Gets or sets the private key corresponding to FreeRDP_SmartcardCertificate (in PEM format).
        /// </summary>
      public string SmartcardPrivateKey
      {
        // Reads the smartcard private key string through the shared key lookup and settings fetch.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_SmartcardPrivateKey");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SmartcardPrivateKey not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the smartcard private key string; the event fires only if SetString succeeds.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_SmartcardPrivateKey");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SmartcardPrivateKey not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SmartcardPrivateKey);
            }
        }
      }

        /// <summary>
        /// Gets or sets the SSPI module name.
        /// </summary>
      public string SspiModule
      {
        // Reads the SSPI module name.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_SspiModule");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SspiModule not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the SSPI module name.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_SspiModule");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_SspiModule not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_SspiModule);
            }
        }
      }

        /// <summary>
        /// Gets or sets the IP address or host name of the Remote Desktop Session Host (RDSH) server to connect to.
        /// </summary>
      public string TargetNetAddress
      {
        // Reads the target network address, following the same three steps as every string getter
        // in this class.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_TargetNetAddress");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TargetNetAddress not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the target network address; passing a name that resolves to no key is impossible
        // here because the key string is fixed.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_TargetNetAddress");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TargetNetAddress not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_TargetNetAddress);
            }
        }
      }

        /// <summary>
        /// Gets or sets the terminal descriptor.
        /// </summary>
      public string TerminalDescriptor
      {
        // Reads the terminal descriptor string.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_TerminalDescriptor");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TerminalDescriptor not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the terminal descriptor string.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_TerminalDescriptor");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TerminalDescriptor not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_TerminalDescriptor);
            }
        }
      }

        /// <summary>
        /// Gets or sets the TLS secrets keylog file.
        /// </summary>
      public string TlsSecretsFile
      {
        // Reads the TLS secrets file path string.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_TlsSecretsFile");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TlsSecretsFile not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the TLS secrets file path; as with every setter here, a failed write raises no
        // exception.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_TlsSecretsFile");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TlsSecretsFile not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_TlsSecretsFile);
            }
        }
      }

        /// <summary>
        /// Gets or sets the path to the RDP Transport Dump
        /// </summary>
      public string TransportDumpFile
      {
        // Reads the transport dump file path.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_TransportDumpFile");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TransportDumpFile not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the transport dump file path.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_TransportDumpFile");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_TransportDumpFile not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_TransportDumpFile);
            }
        }
      }

        /// <summary>
        /// Gets or sets the user specified server name.
        /// </summary>
      public string UserSpecifiedServerName
      {
        // Reads the user-specified server name, which is a setting separate from ServerHostname
        // with its own key.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_UserSpecifiedServerName");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UserSpecifiedServerName not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the user-specified server name; this does not change ServerHostname because each
        // property uses its own key.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_UserSpecifiedServerName");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_UserSpecifiedServerName not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_UserSpecifiedServerName);
            }
        }
      }

        /// <summary>
        /// Gets or sets the RDP username.
        /// </summary>
      public string Username
      {
        // Reads the username string.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_Username");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_Username not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the username string and raises OnSettingChanged with the username identifier on
        // success.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_Username");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_Username not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_Username);
            }
        }
      }

        /// <summary>
        /// Gets or sets the winSCard module library name.
        /// </summary>
      public string WinSCardModule
      {
        // Reads the WinSCard module name.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_WinSCardModule");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_WinSCardModule not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the WinSCard module name.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_WinSCardModule");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_WinSCardModule not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_WinSCardModule);
            }
        }
      }

        /// <summary>
        /// Gets or sets the window title.
        /// </summary>
      public string WindowTitle
      {
        // Reads the window title string.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_WindowTitle");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_WindowTitle not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the window title string.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_WindowTitle");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_WindowTitle not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_WindowTitle);
            }
        }
      }

        /// <summary>
        /// Gets or sets the WM_CLASS.
        /// </summary>
      public string WmClass
      {
        // Reads the WM_CLASS string.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_WmClass");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_WmClass not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            return GetString(settings, key);
        }

        // Writes the WM_CLASS string; this is the last string setting before the pointer-valued
        // properties.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_WmClass");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_WmClass not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = SetString(settings, key, value);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_WmClass);
            }
        }
      }

        /// <summary>
        /// Gets or sets the cell info used for persistent caching (backup &amp; restore).
        /// </summary>
      public (IntPtr, uint) BitmapCacheV2CellInfo
      {
        
        // Builds a (pointer, length) pair from two separate settings: the pointer setting itself
        // and a companion length setting read as uint32.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_BitmapCacheV2CellInfo");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BitmapCacheV2CellInfo not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            // The length key is resolved on its own, so the getter throws if that name is unknown
            // even when the pointer key exists.
            IntPtr lenKey = GetKeyForName("FreeRDP_BitmapCacheV2CellInfoLength");
            if (lenKey.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BitmapCacheV2CellInfoLength not found");
            }

            // The length is read before the pointer, in a separate native call; for example, if
            // the length setting holds 4, the result is (pointer, 4).
            uint length = Ffi.freerdp_settings_get_uint32(settings, lenKey);

            // The pointer is returned as the IntPtr the native call gives, with no marshalling in
            // this accessor, so callers must read the memory themselves using the length.
            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }

        // The setter resolves only the pointer key and passes the pointer and length together in
        // one native call; it never looks up the companion length key.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_BitmapCacheV2CellInfo");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_BitmapCacheV2CellInfo not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            // Item1 is the pointer and Item2 the length, the same order the getter returns, so a
            // tuple read from the getter can be written back unchanged.
            bool success = Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, value.Item2);

            if (success)
            {
                // The event is raised with the pointer setting's identifier only; no separate
                // notification is sent for the length.
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_BitmapCacheV2CellInfo);
            }
        }
      }

        /// <summary>
        /// Gets or sets the device redirection channel def array.
        /// </summary>
      public (IntPtr, uint) ChannelDefArray
      {
        
        // Reads the channel definition array as a pointer paired with the value of its length
        // setting.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_ChannelDefArray");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ChannelDefArray not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            // A missing length key throws, so both names must resolve before any value is
            // returned.
            IntPtr lenKey = GetKeyForName("FreeRDP_ChannelDefArrayLength");
            if (lenKey.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ChannelDefArrayLength not found");
            }

            // The count comes from FreeRDP_ChannelDefArrayLength, not from the memory behind the
            // pointer.
            uint length = Ffi.freerdp_settings_get_uint32(settings, lenKey);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }

        // Writes the channel definition array pointer and its length in a single
        // freerdp_settings_set_pointer_len call.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_ChannelDefArray");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ChannelDefArray not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            // The boolean result controls only the event; a false result is not reported to the
            // caller.
            bool success = Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, value.Item2);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_ChannelDefArray);
            }
        }
      }

        /// <summary>
        /// Gets or sets a serialized blob of cookie that was sent by the server to allow 
        /// reconnecting to a disconnected session.
        /// </summary>
      public (IntPtr, uint) ClientAutoReconnectCookie
      {
        
        // Reads the auto-reconnect cookie blob as a pointer and length pair.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_ClientAutoReconnectCookie");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientAutoReconnectCookie not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            // The cookie length has its own setting name, which is built by appending Length to
            // the pointer key name, as in every pointer getter here.
            IntPtr lenKey = GetKeyForName("FreeRDP_ClientAutoReconnectCookieLength");
            if (lenKey.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientAutoReconnectCookieLength not found");
            }

            // The length and pointer come from two reads, so the pair shows each setting at the
            // moment it was read.
            uint length = Ffi.freerdp_settings_get_uint32(settings, lenKey);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }

        // Writes the cookie pointer and length together; the event fires only on success.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_ClientAutoReconnectCookie");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientAutoReconnectCookie not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, value.Item2);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_ClientAutoReconnectCookie);
            }
        }
      }

        /// <summary>
        /// Gets or sets the client random.
        /// </summary>
      public (IntPtr, uint) ClientRandom
      {
        
        // Reads the client random as a pointer and length pair.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_ClientRandom");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientRandom not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            IntPtr lenKey = GetKeyForName("FreeRDP_ClientRandomLength");
            if (lenKey.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientRandomLength not found");
            }

            // The uint32 length is taken as stored; if the setting holds 0, the tuple carries 0
            // alongside whatever pointer is returned.
            uint length = Ffi.freerdp_settings_get_uint32(settings, lenKey);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }

        // Writes the client random pointer and length.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_ClientRandom");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientRandom not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, value.Item2);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_ClientRandom);
            }
        }
      }

        /// <summary>
        /// Gets or sets the client time zone.
        /// </summary>
      public (IntPtr, uint) ClientTimeZone
      {
        
        // Reads the client time zone as a pointer and length pair.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_ClientTimeZone");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientTimeZone not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            // Uses the time zone length key; it must resolve or the getter throws before any value
            // is read.
            IntPtr lenKey = GetKeyForName("FreeRDP_ClientTimeZoneLength");
            if (lenKey.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientTimeZoneLength not found");
            }

            uint length = Ffi.freerdp_settings_get_uint32(settings, lenKey);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }

        // Writes the client time zone pointer and length through the combined native setter.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_ClientTimeZone");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_ClientTimeZone not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, value.Item2);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_ClientTimeZone);
            }
        }
      }

        /// <summary>
        /// Gets or sets the device redirection device array.
        /// </summary>
      public (IntPtr, uint) DeviceArray
      {
        
        // Reads the device array pointer and the length from FreeRDP_DeviceArrayLength.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_DeviceArray");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DeviceArray not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            IntPtr lenKey = GetKeyForName("FreeRDP_DeviceArrayLength");
            if (lenKey.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DeviceArrayLength not found");
            }

            uint length = Ffi.freerdp_settings_get_uint32(settings, lenKey);

            // The tuple order is pointer first, then length, matching the declared (IntPtr, uint)
            // type.
            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }

        // Writes the device array pointer and length in one call.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_DeviceArray");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DeviceArray not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, value.Item2);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_DeviceArray);
            }
        }
      }

        /// <summary>
        /// Gets or sets the array of channel definition structures for dynamic virtual channels to be opened.
        /// </summary>
      public (IntPtr, uint) DynamicChannelArray
      {
        
        // Reads the dynamic channel array as a pointer paired with its length setting.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_DynamicChannelArray");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DynamicChannelArray not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            IntPtr lenKey = GetKeyForName("FreeRDP_DynamicChannelArrayLength");
            if (lenKey.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DynamicChannelArrayLength not found");
            }

            uint length = Ffi.freerdp_settings_get_uint32(settings, lenKey);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }

        // Writes the dynamic channel array pointer and length; listeners are told only when the
        // native call returns true.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_DynamicChannelArray");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_DynamicChannelArray not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, value.Item2);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_DynamicChannelArray);
            }
        }
      }

        /// <summary>
        /// Gets or sets the Fragment Cache objects negotiated with the server.
        /// </summary>
      public (IntPtr, uint) FragCache
      {
        
        // Reads the fragment cache pointer and the length from its companion setting.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_FragCache");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_FragCache not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            IntPtr lenKey = GetKeyForName("FreeRDP_FragCacheLength");
            if (lenKey.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_FragCacheLength not found");
            }

            uint length = Ffi.freerdp_settings_get_uint32(settings, lenKey);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }

        // Writes the fragment cache pointer and length.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_FragCache");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_FragCache not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, value.Item2);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_FragCache);
            }
        }
      }

        /// <summary>
        /// Gets or sets the Glyph Cache objects negotiated with the server.
        /// </summary>
      public (IntPtr, uint) GlyphCache
      {
        
        // Reads the glyph cache pointer and the length from its companion setting.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_GlyphCache");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_GlyphCache not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            IntPtr lenKey = GetKeyForName("FreeRDP_GlyphCacheLength");
            if (lenKey.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_GlyphCacheLength not found");
            }

            uint length = Ffi.freerdp_settings_get_uint32(settings, lenKey);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }

        // Writes the glyph cache pointer and length through freerdp_settings_set_pointer_len.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_GlyphCache");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_GlyphCache not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, value.Item2);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_GlyphCache);
            }
        }
      }

        /// <summary>
        /// Gets or sets an arbitrary-length blob of load-balancing information, sent to a server at the beginning of an RDP connection.
        /// </summary>
      public (IntPtr, uint) LoadBalanceInfo
      {
        
        // Reads the load-balance info blob as a pointer and length pair, with the length taken
        // from FreeRDP_LoadBalanceInfoLength.
        get
        {
            IntPtr key = GetKeyForName("FreeRDP_LoadBalanceInfo");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_LoadBalanceInfo not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);

            IntPtr lenKey = GetKeyForName("FreeRDP_LoadBalanceInfoLength");
            if (lenKey.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_LoadBalanceInfoLength not found");
            }

            // Read as uint32, so the length cannot be negative; a blob with no content shows up as
            // length 0.
            uint length = Ffi.freerdp_settings_get_uint32(settings, lenKey);

            return (Ffi.freerdp_settings_get_pointer(settings, key), length);
        }

        // Writes the load-balance info pointer and length together; like every setter here, a
        // failed write raises no exception and no event.
        set
        {
            IntPtr key = GetKeyForName("FreeRDP_LoadBalanceInfo");
            if (key.ToInt64() < 0)
            {
                throw new Exception("key FreeRDP_LoadBalanceInfo not found");
            }

            IntPtr settings = Ffi.GetSettings(this.Handle);
            bool success = Ffi.freerdp_settings_set_pointer_len(settings, key, value.Item1, value.Item2);

            if (success)
            {
                OnSettingChanged?.Invoke(this, Settings.FreeRDP_LoadBalanceInfo);
            }
        }
      }
    }
}
