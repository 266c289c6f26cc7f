/*
 * Wraps one native RDP client instance that is held as a pointer handle. The private constructor
 * creates the instance and registers callbacks. TryCreate also registers the session and resets
 * several env-backed settings, and Dispose or the finalizer releases everything through the Handle
 * setter. Most instance members pass the current Handle to a static overload that calls Ffi, so
 * the static overloads also work on a raw pointer. handleLock serializes handle replacement with
 * Connect and Disconnect, while other calls read Handle without locking. The file also covers
 * smart card enumeration, pen dispatch, SSPI settings by name, and a logging bridge that hands
 * UTF-8 C strings to native code.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

using static Daldevel.Rdp.Native.Input;

namespace Daldevel.Rdp.Native;

public partial class NativeRdp : IDisposable
{
    /// <summary>
    /// Guards the handle swap in the Handle setter and the Connect and Disconnect calls, so the
    /// instance cannot be freed or replaced while those two run.
    /// </summary>
    private readonly object handleLock = new object();
    /// <summary>
    /// IntPtr.Zero means no native instance exists: before creation, after a failed CreateInstance,
    /// or after Dispose.
    /// </summary>
    private IntPtr handle = IntPtr.Zero;

    /// <summary>
    /// A plain managed holder that the setter replaces wholesale and that is not pushed to native
    /// settings anywhere in this file.
    /// </summary>
    private CliprdrSettings clipboardSettings = new CliprdrSettings();

    /// <summary>
    /// Like clipboardSettings, this is a managed holder that the property swaps without touching
    /// the native instance.
    /// </summary>
    private NowProtoSettings nowProtoSettings = new();

    /// <summary>
    /// Backed by the named environment-style setting. It is not in the list that TryCreate unsets,
    /// so a new instance keeps whatever value it already holds.
    /// </summary>
    private EnvSetting<string?, StringConvertable> openH264LibraryPath = new("FREERDP_OPENH264_LIBRARY_PATH");

    /// <summary>
    /// The constructor subscribes SettingChanged to this event, so every instance handles its own
    /// setting-change notifications.
    /// </summary>
    internal event SettingChangedEventHandler? OnSettingChanged;

    public event CreateCliprdrEventHandler? OnCreateCliprdr;
    public event AuthenticateEventHandler? OnAuthenticate;
    public event AuthenticateEventHandler? OnGatewayAuthenticate;
    public event BeforeClientCopyEventHandler? OnBeforeClientCopy;
    public event BeforeServerCopyEventHandler? OnBeforeServerCopy;
    public event ChannelConnectedEventHandler? OnChannelConnected;
    public event ChannelReceivedDataEventHandler? OnChannelReceivedData;
    public event ClipboardChangedEventHandler? OnClipboardChanged;
    public event ClipboardOperationFailedEventHandler? OnClipboardOperationFailed;
    public event DefaultCursorEventHandler? OnDefaultCursor;
    public event DesktopSizeChangedEventHandler? OnDesktopSizeChanged;
    public event ErrorEventHandler? OnError;
    public event FreeCursorEventHandler? OnFreeCursor;
    public event GatewayMessageEventHandler? OnGatewayMessage;
    public event LogonErrorInfoEventHandler? OnLogonErrorInfo;
    public event NewCursorEventHandler? OnNewCursor;
    public event RegionUpdatedEventHandler? OnRegionUpdated;
    public event SetCursorEventHandler? OnSetCursor;
    public event VerifyCertificateEventHandler? OnVerifyCertificate;
    public event VerifyX509CertificateEventHandler? OnVerifyX509Certificate;
    public event VerifyX509CertificateRawEventHandler? OnVerifyX509CertificateEx;

    /// <summary>
    /// These four settings, along with four SSPI ones, are the settings TryCreate calls Unset on
    /// when it builds a new instance.
    /// </summary>
    private EnvSetting<bool?, BoolStringConvertable> winscardUseSystemSmartCard = new("WINSCARD_USE_SYSTEM_SCARD");
    private EnvSetting<string?, StringConvertable> winscardSmartCardContainerName = new("WINSCARD_SMARTCARD_CONTAINER_NAME");
    private EnvSetting<string?, StringConvertable> winscardCertificateFilePath = new("WINSCARD_CERTIFICATE_FILE_PATH");
    private EnvSetting<string?, StringConvertable> winscardCertificateFileData = new("WINSCARD_CERTIFICATE_FILE_DATA");
    /// <summary>
    /// Reads and writes go straight to the backing setting's Value, with no native call and no
    /// Handle involved.
    /// </summary>
    public bool? WinSCardUseSystemSmartCard
    {
        get => winscardUseSystemSmartCard.Value;
        set => winscardUseSystemSmartCard.Value = value;
    }

    public string? WinSCardSmartCardContainerName
    {
        get => winscardSmartCardContainerName.Value;
        set => winscardSmartCardContainerName.Value = value;
    }

    public string? WinSCardCertificateFilePath
    {
        get => winscardCertificateFilePath.Value;
        set => winscardCertificateFilePath.Value = value;
    }

    public string? WinSCardCertificateFileData
    {
        get => winscardCertificateFileData.Value;
        set => winscardCertificateFileData.Value = value;
    }

    /// <summary>
    /// Uses the current Handle, so it enumerates against this instance's native settings.
    /// </summary>
    public SmartCardCertInfo[] GetSmartCardCerts(bool gateway = false) => GetSmartCardCerts(Handle, gateway);

    public static string? GetSecurityStatusString(long status) => Ffi.GetSecurityStatusString(status).FromCString();

    /// <summary>
    /// The native call fills buffer with an array of count pointers, each pointing to one
    /// certificate struct. When the call fails, an empty array comes back and the list is not freed
    /// because none was handed out.
    /// </summary>
    public static SmartCardCertInfo[] GetSmartCardCerts(IntPtr instance, bool gateway)
    {
        IntPtr buffer;
        nuint count;

        if (!Ffi.smartcard_enumerateCerts(Ffi.GetSettings(instance), out buffer, out count, gateway)) return Array.Empty<SmartCardCertInfo>();

        try
        {
            // count arrives as nuint. Widening it to ulong lets the loop index cover any native
            // count.
            var length = count.ToUInt64();
            var result = new Ffi.SmartCardCertInfo[length];

            for (ulong i = 0; i < length; ++i)
            {
                // The pointer array is read with one pointer size per step: on a 64-bit process,
                // entry 3 sits at byte offset 24. checked throws OverflowException instead of
                // wrapping if an offset exceeds int range.
                var offset = checked((int)(i * ((ulong)IntPtr.Size)));
                var ptr = Marshal.ReadIntPtr(buffer, offset);
                result[i] = Marshal.PtrToStructure<Ffi.SmartCardCertInfo>(ptr);
            }

            // Native structs are copied into managed SmartCardCertInfo objects before the finally
            // block frees the native list, so the result does not depend on native memory.
            return result.Select(x => new SmartCardCertInfo(x)).ToArray();
        }
        finally
        {
            // Runs even when marshalling throws, so the native list is always released once
            // enumeration has succeeded.
            Ffi.smartcardCertList_Free(buffer, count);
        }
    }

    public IntPtr Handle
    {
        get => handle;
        // Any existing instance is torn down before the new value is stored: callbacks are
        // unregistered, the session is dropped, and the native memory is freed. Assigning
        // IntPtr.Zero is therefore how Dispose releases the instance.
        private set
        {
            lock (handleLock)
            {
                if (handle != IntPtr.Zero)
                {
                    // Callbacks and the session registration are removed before FreeInstance, so
                    // no registration keyed to this pointer outlives the memory it refers to.
                    UnregisterCallbacks();
                    UnregisterSession(this);
                    Ffi.FreeInstance(handle);
                    handle = IntPtr.Zero;
                }
                handle = value;
            }
        }
    }

    public string? OpenH264LibraryPath
    {
        get => openH264LibraryPath.Value;
        set => openH264LibraryPath.Value = value;
    }

    /// <summary>
    /// Each obsolete member below forwards to a static overload with the current Handle. The
    /// write-only properties have no getter, so their values cannot be read back here.
    /// </summary>
    [Obsolete("Please use PerformanceFlags instead", false)]
    public void SetPerformanceFlags(bool disableWallpaper, bool allowFontSmoothing, bool allowDesktopComposition, bool bitmapCacheEnabled,
        bool disableFullWindowDrag, bool disableMenuAnims, bool disableThemes)
    {
        SetPerformanceFlags(Handle, disableWallpaper, allowFontSmoothing, allowDesktopComposition, bitmapCacheEnabled, disableFullWindowDrag, disableMenuAnims, disableThemes);
    }

    [Obsolete("Please use TLSMaxVersion property instead")]
    public ushort EnforceTlsMaxVersion
    {
        set => SetEnforceTlsMaxVersion(Handle, value);
    }

    [Obsolete("Please use TLSMinVersion property instead")]
    public ushort EnforceTlsMinVersion
    {
        set => SetEnforceTlsMinVersion(Handle, value);
    }

    [Obsolete("Please use AllowUnanouncedOrdersFromServer property instead")]
    public bool RelaxOrderChecks
    {
        set => SetRelaxOrderChecks(Handle, value);
    }

    [Obsolete("Please use SspiModule property instead.")]
    public string SSPIModule
    {
        set => SetSSPIModule(Handle, value);
    }

    [Obsolete("Please use SetConnectionInfo(string, string, string, string, uint, uint, int) instead", false)]
    public bool SetConnectionInfo(string hostname, string username, string password, string domain, uint width, uint height, uint colorDepth,
        uint port, int codecLevel, CredentialParsingBehaviour parsingBehaviour = CredentialParsingBehaviour.None)
    {
        return SetConnectionInfo(Handle, hostname, username, password, domain, width, height, colorDepth, port, codecLevel, parsingBehaviour);
    }

    [Obsolete("Please use TlsSecurity, NlaSecurity, RdpSecurity properties instead", false)]
    public void SetSecurityInfo(bool useTLS, bool useNLA, bool useRDP = true)
    {
        SetSecurityInfo(Handle, useTLS, useNLA, useRDP);
    }

    [Obsolete("Use ConsoleSession, RestrictedAdminMode properties instead", false)]
    public void SetConsoleMode(bool useConsoleMode, bool useRestrictedAdminMode)
    {
        SetConsoleMode(Handle, useConsoleMode, useRestrictedAdminMode);
    }

    [Obsolete("Please use DesktopScaleFactor and DeviceScaleFactor properties instead", false)]
    public void SetScaleFactor(uint desktopScaleFactor, uint deviceScaleFactor)
    {
        SetScaleFactor(Handle, desktopScaleFactor, deviceScaleFactor);
    }

    [Obsolete("Use SetAudioSettings instead")]
    public ushort AudioQualityMode
    {
        set => SetAudioQualityMode(Handle, value);
    }

    [Obsolete("Use SetAudioSettings instead")]
    public ushort AudioFormat
    {
        set => SetAudioFormat(Handle, value);
    }

    [Obsolete("Use SetAudioSettings instead")]
    public string AudioSubSystem
    {
        set => SetAudioSubSystem(Handle, value);
    }

    [Obsolete("Use SetAudioSettings instead")]
    public void SetRedirectAudio(int redirectSound, bool redirectCapture)
    {
        SetRedirectAudio(Handle, redirectSound, redirectCapture);
    }

    public CliprdrSettings ClipboardSettings
    {
        get => clipboardSettings;
        set => clipboardSettings = value;
    }

    /// <summary>
    /// Like the other write-only properties here, this pushes the value into the native instance
    /// immediately through the static setter.
    /// </summary>
    public string HyperVInfo
    {
        set => SetHyperVInfo(Handle, value);
    }

    public IntPtr InitialBuffer
    {
        set => SetInitialBuffer(Handle, value);
    }

    public uint NetworkConnectionType
    {
        set => SetNetworkConnectionType(Handle, value);
    }

    public NowProtoSettings NowProtoSettings
    {
        get => nowProtoSettings;
        set => nowProtoSettings = value;
    }

    public bool RedirectAllDrives
    {
        set => SetRedirectAllDrives(Handle, value);
    }

    /// <summary>
    /// Returns false without throwing: when construction throws, when CreateInstance yields no
    /// handle, or when session registration fails. Only on success does rdp get a value.
    /// </summary>
    public static bool TryCreate([NotNullWhen(true)] out NativeRdp? rdp)
    {
        rdp = null;

        NativeRdp candidate;
        try
        {
            candidate = new NativeRdp();
        }
        catch
        {
            return false;
        }

        // The constructor does not throw on a zero handle, so that case has to be checked here.
        // The candidate holds nothing native to free and is simply dropped.
        if (candidate.Handle == IntPtr.Zero)
        {
            return false;
        }

        // Dispose is called here because the candidate owns a live native handle with callbacks
        // registered, and the Handle setter frees both.
        if (!RegisterSession(candidate))
        {
            candidate.Dispose();
            return false;
        }

        // Unset runs on these eight settings only after the session is registered. sspiLogLevel,
        // sspiLogPath and openH264LibraryPath are not in the list and keep their current values.
        foreach (IEnvSetting setting in new IEnvSetting[]
        {
            candidate.winscardUseSystemSmartCard,
            candidate.winscardSmartCardContainerName,
            candidate.winscardCertificateFilePath,
            candidate.winscardCertificateFileData,
            candidate.sspiDnsUrl,
            candidate.sspiKdcUrl,
            candidate.sspiPkcs11ModulePath,
            candidate.sspiSCardType,
        })
        {
            setting.Unset();
        }

        rdp = candidate;
        return true;
    }

    private NativeRdp()
    {
        // Assigning through the setter frees any prior handle, although a new object has none.
        // Callbacks are registered only for a nonzero handle, while SettingChanged is subscribed
        // either way.
        Handle = CreateInstance();
        if (Handle != IntPtr.Zero)
        {
            RegisterCallbacks();
        }
        OnSettingChanged += SettingChanged;
    }

    /// <summary>
    /// A null NativeRdp converts to IntPtr.Zero, so an instance can be passed wherever a static
    /// overload expects a pointer.
    /// </summary>
    public static implicit operator IntPtr(NativeRdp? rdp)
    {
        return rdp?.Handle ?? IntPtr.Zero;
    }

    /// <summary>
    /// Both the explicit and finalizer paths only clear Handle, and the setter then unregisters and
    /// frees the native instance under handleLock.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        Handle = IntPtr.Zero;
    }

    public void Dispose()
    {
        Dispose(true);
        // The native instance is already released, so finalization is suppressed to stop a second
        // Dispose(false) from running.
        GC.SuppressFinalize(this);
    }

    ~NativeRdp()
    {
        Dispose(false);
    }

    /// <summary>
    /// Holding handleLock keeps Handle from being freed or swapped by Dispose while the native
    /// connect call is running.
    /// </summary>
    public bool Connect()
    {
        lock (handleLock)
        {
            return Connect(Handle);
        }
    }

    public bool Disconnect()
    {
        lock (handleLock)
        {
            return Disconnect(Handle);
        }
    }

    /// <summary>
    /// Unlike Connect and Disconnect, this and the other forwarding calls below read Handle without
    /// taking handleLock.
    /// </summary>
    public bool CheckEventHandles(IntPtr buffer)
    {
        return CheckEventHandles(Handle, buffer);
    }

    public bool AbortConnect()
    {
        return AbortConnect(Handle);
    }

    public uint GetLastError()
    {
        return GetLastError(Handle);
    }

    public uint GetLastNlaSspiError() => GetLastNlaSspiError(Handle);

    /// <summary>
    /// Starts from PERF_FLAG_NONE and adds one constant per true argument. The disable arguments
    /// contribute PERF_DISABLE_* values and the allow arguments contribute PERF_ENABLE_* values.
    /// Unlike the obsolete overload, this has no bitmap-cache parameter.
    /// </summary>
    public static uint GetPerformanceFlags(bool disableWallpaper, bool allowFontSmoothing, bool allowDesktopComposition, bool disableFullWindowDrag,
        bool disableMenuAnims, bool disableThemes)
    {
        uint performanceFlags = PERF_FLAG_NONE;

        if (disableFullWindowDrag)
        {
            performanceFlags += PERF_DISABLE_FULLWINDOWDRAG;
        }

        if (disableMenuAnims)
        {
            performanceFlags += PERF_DISABLE_MENUANIMATIONS;
        }

        if (disableThemes)
        {
            performanceFlags += PERF_DISABLE_THEMING;
        }

        if (disableWallpaper)
        {
            performanceFlags += PERF_DISABLE_WALLPAPER;
        }

        if (allowDesktopComposition)
        {
            performanceFlags += PERF_ENABLE_DESKTOP_COMPOSITION;
        }

        if (allowFontSmoothing)
        {
            performanceFlags += PERF_ENABLE_FONT_SMOOTHING;
        }

        return performanceFlags;
    }

    public void RedirectDrive(string name, string path)
    {
        RedirectDrive(Handle, name, path);
    }

    public void SendClipboardText(string text)
    {
        SendClipboard(Handle, text);
    }

    public void SendCursorEvent(int x, int y, int flags)
    {
        SendCursorEvent(Handle, x, y, flags);
    }

    public void SendCursorEventEx(int x, int y, int flags)
    {
        SendCursorEventEx(Handle, x, y, flags);
    }

    public bool SendFocusInEvent(short toggleStates)
    {
        return SendFocusInEvent(Handle, toggleStates);
    }

    public void SendScanCode(int flags, uint scanCode)
    {
        SendScanCode(Handle, flags, scanCode);
    }

    public bool SendSynchronizeEvent(uint flags)
    {
        return SendSynchronizeEvent(Handle, flags);
    }

    [Obsolete("Please use SendUnicode(ushort, bool) instead", false)]
    public void SendUnicode(int unicode)
    {
        SendUnicode(Handle, unicode);
    }

    public void SendUnicode(ushort unicode, bool down)
    {
        SendUnicode(Handle, unicode, down);
    }

    public void SendVirtualKeyCode(int keycode, bool down)
    {
        SendVirtualKeyCode(Handle, keycode, down);
    }

    /// <summary>
    /// AudioFormat is applied only when it is above zero, and AudioSubSystem only when it is
    /// non-empty, so zero or empty values leave the native defaults alone. Quality and redirect
    /// mode are always written, with their enums cast to the native integer types.
    /// </summary>
    public void SetAudioSettings(AudioSettings audioSettings)
    {
        if (audioSettings.AudioFormat > 0)
        {
            SetAudioFormat(handle, audioSettings.AudioFormat);
        }

        if (!string.IsNullOrEmpty(audioSettings.AudioSubSystem))
        {
            SetAudioSubSystem(handle, audioSettings.AudioSubSystem);
        }

        SetAudioQualityMode(handle, (ushort)audioSettings.AudioQuality);
        SetRedirectAudio(handle, (int)audioSettings.AudioMode, audioSettings.RedirectCapture);
    }

    public uint SetDesktopWidth(uint desktopWidth)
    {
        return SetDesktopWidth(Handle, desktopWidth);
    }

    public static uint GetScanCodeFromVK(uint keycode, uint keyboardType)
    {
        return Ffi.GetScanCodeFromVK(keycode, keyboardType);
    }

    public static uint GetVKFromKeyCode(uint keycode, uint flags)
    {
        return Ffi.GetVKFromKeyCode(keycode, flags);
    }

    public static void SendKeyEvent(IntPtr instance, int keycode, bool down)
    {
        Ffi.SendKeyEvent(instance, keycode, down);
    }

    /// <summary>
    /// The CString made by the using declaration is disposed when the method returns, so it lives
    /// only for the duration of the native call.
    /// </summary>
    public static void SetAlternateShell(IntPtr instance, string shell)
    {
        using var cstr = (CString)shell;
        Ffi.SetAlternateShell(instance, cstr);
    }

    public static bool SendMonitorLayout(IntPtr instance, uint targetWidth, uint targetHeight)
    {
        return Ffi.SendMonitorLayout(instance, targetWidth, targetHeight);
    }

    /// <summary>
    /// The scale factors are written to the instance settings first, so they are already in place
    /// when the layout is sent with the target size.
    /// </summary>
    public static bool SendMonitorLayout(IntPtr instance, uint targetWidth, uint targetHeight, uint desktopScaleFactor, uint deviceScaleFactor)
    {
        SetScaleFactor(instance, desktopScaleFactor, deviceScaleFactor);
        return SendMonitorLayout(instance, targetWidth, targetHeight);
    }

    public static void SetShellWorkingDirectory(IntPtr instance, string directory)
    {
        using var cstr = (CString)directory;
        Ffi.SetShellWorkingDirectory(instance, cstr);
    }

    /// <summary>
    /// The name is converted to a CString that lives only for this call. The bool result comes
    /// straight from the native side.
    /// </summary>
    public static bool CreateSharedBuffer(string name, int size)
    {
        using var cname = (CString)name;
        return Ffi.CreateSharedBuffer(cname, size);
    }

    public static void DestroySharedBuffer(string name)
    {
        using var cname = (CString)name;
        Ffi.DestroySharedBuffer(cname);
    }

    public static void SetRedirectPrinters(IntPtr instance, bool redirect)
    {
        Ffi.SetRedirectPrinters(instance, redirect);
    }

    /// <summary>
    /// These one-line setters write a native setting by its name through SetValueForName and return
    /// whether the write succeeded.
    /// </summary>
    public static bool SetDeactivateClientDecoding(IntPtr instance, bool value) => SetValueForName(instance, Settings.FreeRDP_DeactivateClientDecoding, value);

    public static bool SetRelaxOrderChecks(IntPtr instance, bool value) => SetValueForName(instance, Settings.FreeRDP_AllowUnanouncedOrdersFromServer, value);

    public static bool SetGlyphCache(IntPtr instance, uint value) => SetValueForName(instance, Settings.FreeRDP_GlyphSupportLevel, value);

    public static bool SetEnforceTlsMinVersion(IntPtr instance, ushort value) => SetValueForName(instance, Settings.FreeRDP_TLSMinVersion, value);

    public static bool SetEnforceTlsMaxVersion(IntPtr instance, ushort value) => SetValueForName(instance, Settings.FreeRDP_TLSMaxVersion, value);

    public static bool SetSSPIModule(IntPtr instance, string value) => SetValueForName(instance, Settings.FreeRDP_SspiModule, value);

    public static bool SetUserSpecifiedServerName(IntPtr instance, string value) => SetValueForName(instance, Settings.FreeRDP_UserSpecifiedServerName, value);

    public static bool SetAuthenticationPackageList(IntPtr instance, string value) => SetValueForName(instance, Settings.FreeRDP_AuthenticationPackageList, value);

    public static bool SetKerberosKdcUrl(IntPtr instance, string value) => SetValueForName(instance, Settings.FreeRDP_KerberosKdcUrl, value);

    public static bool SetCompressionEnabled(IntPtr instance, bool value) => SetValueForName(instance, Settings.FreeRDP_CompressionEnabled, value);

    public static bool SetCompressionLevel(IntPtr instance, uint value) => SetValueForName(instance, Settings.FreeRDP_CompressionLevel, value);

    public static bool SetRemoteApplicationName(IntPtr instance, string value) => SetValueForName(instance, Settings.FreeRDP_RemoteApplicationName, value);

    public static bool SetRemoteApplicationProgram(IntPtr instance, string value) => SetValueForName(instance, Settings.FreeRDP_RemoteApplicationProgram, value);

    public static bool SetMultiTouchInput(IntPtr instance, bool value) => SetValueForName(instance, Settings.FreeRDP_MultiTouchInput, value);

    /// <summary>
    /// SplitPerformanceFlags runs only after the combined value has been stored. A failed write
    /// returns false and the split is skipped.
    /// </summary>
    public static bool SetPerformanceFlags(IntPtr instance, uint value)
    {
        if (SetValueForName(instance, Settings.FreeRDP_PerformanceFlags, value))
        {
            Ffi.SplitPerformanceFlags(instance);
            return true;
        }
        return false;
    }

    public static bool SetProxyType(IntPtr instance, uint value) => SetValueForName(instance, Settings.FreeRDP_ProxyType, value);

    public static bool SetBitmapCacheEnabled(IntPtr instance, bool value) => SetValueForName(instance, Settings.FreeRDP_BitmapCacheEnabled, value);

    /// <summary>
    /// The flags enum is cast to uint because the native entry point takes raw flag bits.
    /// </summary>
    public static bool HandleTouch(IntPtr instance, TouchEventType flags, uint finger, uint pressure, int x, int y)
    {
        return Ffi.HandleTouch(instance, (uint)flags, finger, pressure, x, y);
    }

    public static bool RegisterPen(IntPtr instance, PenEventType flags, int deviceId, double maxPressure)
    {
        return Ffi.RegisterPen(instance, (uint)flags, deviceId, maxPressure);
    }

    public static bool IsPen(IntPtr instance, int deviceId) => Ffi.IsPen(instance, deviceId);

    public static bool PenCancelAll(IntPtr instance) => Ffi.PenCancelAll(instance);

    /// <summary>
    /// Chooses the Ffi entry point that matches exactly which optional values are present. Each of
    /// the 16 presence combinations of pressure, rotation, tiltx and tilty reaches one branch,
    /// checked from the four-value case down to none. For example, with pressure and tiltx set and
    /// the others null, every earlier test fails and HandlePenPressureTiltX is called.
    /// </summary>
    public static bool HandlePen(IntPtr instance, PenEventType flags, int deviceId, int x, int y,
        double? pressure, uint? rotation, int? tiltx, int? tilty)
    {
        if (pressure.HasValue && rotation.HasValue && tiltx.HasValue && tilty.HasValue)
        {
            return Ffi.HandlePenPressureRotationTiltXTiltY(instance, (uint)flags, deviceId, x, y, pressure.Value, rotation.Value, tiltx.Value, tilty.Value);
        }
        else if (pressure.HasValue && rotation.HasValue && tiltx.HasValue)
        {
            return Ffi.HandlePenPressureRotationTiltX(instance, (uint)flags, deviceId, x, y, pressure.Value, rotation.Value, tiltx.Value);
        }
        else if (pressure.HasValue && rotation.HasValue && tilty.HasValue)
        {
            return Ffi.HandlePenPressureRotationTiltY(instance, (uint)flags, deviceId, x, y, pressure.Value, rotation.Value, tilty.Value);
        }
        else if (pressure.HasValue && tiltx.HasValue && tilty.HasValue)
        {
            return Ffi.HandlePenPressureTiltXTiltY(instance, (uint)flags, deviceId, x, y, pressure.Value, tiltx.Value, tilty.Value);
        }
        else if (rotation.HasValue && tiltx.HasValue && tilty.HasValue)
        {
            return Ffi.HandlePenRotationTiltXTiltY(instance, (uint)flags, deviceId, x, y, rotation.Value, tiltx.Value, tilty.Value);
        }
        else if (rotation.HasValue && tilty.HasValue)
        {
            return Ffi.HandlePenRotationTiltY(instance, (uint)flags, deviceId, x, y, rotation.Value, tilty.Value);
        }
        else if (rotation.HasValue && tiltx.HasValue)
        {
            return Ffi.HandlePenRotationTiltX(instance, (uint)flags, deviceId, x, y, rotation.Value, tiltx.Value);
        }
        else if (tiltx.HasValue && tilty.HasValue)
        {
            return Ffi.HandlePenTiltXTiltY(instance, (uint)flags, deviceId, x, y, tiltx.Value, tilty.Value);
        }
        else if (pressure.HasValue && rotation.HasValue)
        {
            return Ffi.HandlePenPressureRotation(instance, (uint)flags, deviceId, x, y, pressure.Value, rotation.Value);
        }
        else if (pressure.HasValue && tiltx.HasValue)
        {
            return Ffi.HandlePenPressureTiltX(instance, (uint)flags, deviceId, x, y, pressure.Value, tiltx.Value);
        }
        else if (pressure.HasValue && tilty.HasValue)
        {
            return Ffi.HandlePenPressureTiltY(instance, (uint)flags, deviceId, x, y, pressure.Value, tilty.Value);
        }
        else if (tiltx.HasValue)
        {
            return Ffi.HandlePenTiltX(instance, (uint)flags, deviceId, x, y, tiltx.Value);
        }
        else if (tilty.HasValue)
        {
            return Ffi.HandlePenTiltY(instance, (uint)flags, deviceId, x, y, tilty.Value);
        }
        else if (pressure.HasValue)
        {
            return Ffi.HandlePenPressure(instance, (uint)flags, deviceId, x, y, pressure.Value);
        }
        else if (rotation.HasValue)
        {
            return Ffi.HandlePenRotation(instance, (uint)flags, deviceId, x, y, rotation.Value);
        }
        else
        {
            // Reached only when all four optional values are null, so only the position and flags
            // are sent.
            return Ffi.HandlePen(instance, (uint)flags, deviceId, x, y);
        }
    }

    /// <summary>
    /// Bools are written as the strings "TRUE" or "FALSE" through the string overload.
    /// </summary>
    private static bool SetValueForName(IntPtr instance, string name, bool value)
        => SetValueForName(instance, name, value ? "TRUE" : "FALSE");

    /// <summary>
    /// A uint is written as its decimal text: 3 becomes "3".
    /// </summary>
    private static bool SetValueForName(IntPtr instance, string name, uint value)
        => SetValueForName(instance, name, value.ToString());
}

#region Sspi
public partial class NativeRdp
{
    public SspiSettings.AuthPackage SspiAuthPackage
    {

        // Parses AuthenticationPackageList into a package value. Names it cannot map are collected
        // separately and logged at debug level, not treated as an error.
        get
        {
            List<string> unknownPackages;
            var pkg = SspiSettings.FromAuthPackageList(AuthenticationPackageList, out unknownPackages);

            if (unknownPackages.Count > 0)
            {
                // Through CallerMemberName, this log entry records the member as SspiAuthPackage
                // along with the line and file of this call.
                WLog_DBG(Tag, "unknown authentication packages: " + string.Join(", ", unknownPackages));
            }

            return pkg;
        }
        // The setter rebuilds the whole list string from the value and replaces
        // AuthenticationPackageList.
        set => AuthenticationPackageList = SspiSettings.ToAuthPackageList(value);
    }

    /// <summary>
    /// Reset by TryCreate on each new instance, like sspiKdcUrl, sspiPkcs11ModulePath and
    /// sspiSCardType.
    /// </summary>
    private EnvSetting<string?, StringConvertable> sspiDnsUrl = new("SSPI_DNS_URL");
    public string? SspiDnsUrl
    {
        get => sspiDnsUrl.Value;
        set => sspiDnsUrl.Value = value;
    }

    private EnvSetting<string?, StringConvertable> sspiKdcUrl = new("SSPI_KDC_URL");
    public string? SspiKdcUrl
    {
        get => sspiKdcUrl.Value;
        set => sspiKdcUrl.Value = value;
    }

    private EnvSetting<string?, StringConvertable> sspiPkcs11ModulePath = new("SSPI_PKCS11_MODULE_PATH");
    public string? SspiPkcs11ModulePath
    {
        get => sspiPkcs11ModulePath.Value;
        set => sspiPkcs11ModulePath.Value = value;
    }

    private EnvSetting<string?, StringConvertable> sspiSCardType = new("SSPI_SCARD_TYPE");
    public string? SspiSCardType
    {
        get => sspiSCardType.Value;
        set => sspiSCardType.Value = value;
    }

    /// <summary>
    /// Not among the settings TryCreate unsets, so this one and sspiLogPath keep earlier values
    /// across new instances.
    /// </summary>
    private EnvSetting<string?, StringConvertable> sspiLogLevel = new("SSPI_LOG_LEVEL");
    public string? SspiLogLevel
    {
        get => sspiLogLevel.Value;
        set => sspiLogLevel.Value = value;
    }

    private EnvSetting<string?, StringConvertable> sspiLogPath = new("SSPI_LOG_PATH");
    public string? SspiLogPath
    {
        get => sspiLogPath.Value;
        set => sspiLogPath.Value = value;
    }
}
#endregion

#region Helpers
public partial class NativeRdp
{
    /// <summary>
    /// Looks up the native key for a setting name. The converted CString stays alive only for the
    /// lookup call.
    /// </summary>
    internal static IntPtr GetKeyForName(string name)
    {
        using CString cname = name;
        return Ffi.freerdp_settings_get_key_for_name(cname);
    }

    /// <summary>
    /// Reads a string setting by key and converts the native C string to a managed string.
    /// </summary>
    internal static string? GetString(IntPtr settings, IntPtr key) => Ffi.freerdp_settings_get_string(settings, key).FromCString();

    /// <summary>
    /// The param is converted to a CString for the duration of the native set call, and the native
    /// bool result is returned.
    /// </summary>
    internal static bool SetString(IntPtr settings, IntPtr key, string? param)
    {
        using CString? cparam = param;
        return Ffi.freerdp_settings_set_string(settings, key, cparam);
    }

    /// <summary>
    /// Each WLog_* wrapper maps to one native level. Caller attributes fill in the line, file and
    /// member of the calling site, and those values are passed on explicitly so that PrintMessage's
    /// own defaults do not replace them with this file's details.
    /// </summary>
    public static void WLog_VRB(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "") => PrintMessage(WLOG_TRACE, tag, message, lineNumber, file, module);
    public static void WLog_DBG(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "") => PrintMessage(WLOG_DEBUG, tag, message, lineNumber, file, module);
    public static void WLog_INFO(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "") => PrintMessage(WLOG_INFO, tag, message, lineNumber, file, module);
    public static void WLog_WARN(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "") => PrintMessage(WLOG_WARN, tag, message, lineNumber, file, module);
    public static void WLog_ERR(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "") => PrintMessage(WLOG_ERROR, tag, message, lineNumber, file, module);
    public static void WLog_FATAL(string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "") => PrintMessage(WLOG_FATAL, tag, message, lineNumber, file, module);

    /// <summary>
    /// Each string is encoded into an array one byte longer than its UTF-8 length, and that extra
    /// byte stays zero to act as the C terminator. For example, the tag "RDP" becomes 4 bytes with
    /// a final 0.
    /// </summary>
    static void PrintMessage(int level, string tag, string message, [CallerLineNumber] int lineNumber = 0, [CallerFilePath] string file = "", [CallerMemberName] string module = "")
    {
        var tagBytes = new byte[Encoding.UTF8.GetByteCount(tag) + 1];
        Encoding.UTF8.GetBytes(tag).CopyTo(tagBytes, 0);

        var messageBytes = new byte[Encoding.UTF8.GetByteCount(message) + 1];
        Encoding.UTF8.GetBytes(message).CopyTo(messageBytes, 0);

        var fileBytes = new byte[Encoding.UTF8.GetByteCount(file) + 1];
        Encoding.UTF8.GetBytes(file).CopyTo(fileBytes, 0);

        var funcBytes = new byte[Encoding.UTF8.GetByteCount(module) + 1];
        Encoding.UTF8.GetBytes(module).CopyTo(funcBytes, 0);

        // The arguments are passed in the native order: tag, level, line, file, function, then
        // message. The line number is cast to uint.
        Ffi.PrintMessage(tagBytes, level, (uint)lineNumber, fileBytes, funcBytes, messageBytes);
    }

}
#endregion
