/*
 * Exposes boolean settings of the native FreeRDP settings object as C# properties on the partial
 * NativeRdp class. Every accessor gets a numeric key from the setting's string name through
 * GetKeyForName and throws if that key is negative. It then gets the settings pointer from Handle
 * through Ffi.GetSettings and calls freerdp_settings_get_bool or freerdp_settings_set_bool.
 * Nothing is cached, so each read or write repeats the key lookup and the settings fetch. Setters
 * raise OnSettingChanged with the matching Settings member only when the native set call returns
 * true, and reads never raise it.
 */
#nullable enable
using System;

namespace Daldevel.Rdp.Native;

public partial class NativeRdp
{
    /// <summary>
    /// The property has no backing field, so its value is whatever the native settings hold at the
    /// moment of the call, including changes made there by other code.
    /// </summary>
    public bool EncomspVirtualChannel
    {
        get
        {
            var key = GetKeyForName("FreeRDP_EncomspVirtualChannel");
            // The check is strictly less than zero, so a key of 0 passes and is used, while -1
            // throws before the settings object is fetched; a bad name never reaches the native
            // call.
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_EncomspVirtualChannel not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_EncomspVirtualChannel");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_EncomspVirtualChannel not found");
            // A false return from freerdp_settings_set_bool leaves the setter silent, with no
            // exception and no event, so callers cannot tell from the setter alone whether the
            // write took effect and must read the property back.
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_EncomspVirtualChannel);
        }
    }

    /// <summary>
    /// The name string, the exception text and the Settings member must all spell
    /// FreeRDP_ExtSecurity. The string selects the native key, while the enum member only labels
    /// the event.
    /// </summary>
    public bool ExtSecurity
    {
        get
        {
            var key = GetKeyForName("FreeRDP_ExtSecurity");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_ExtSecurity not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_ExtSecurity");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_ExtSecurity not found");
            // The event fires on every successful set, even when value equals what was already
            // stored, because no old value is read for comparison; writing true twice raises two
            // events.
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_ExtSecurity);
        }
    }

    /// <summary>
    /// The getter and setter each call GetKeyForName with their own literal, so a typo in just one
    /// of the two would make only that accessor throw while the other keeps working.
    /// </summary>
    public bool ExternalCertificateManagement
    {
        get
        {
            var key = GetKeyForName("FreeRDP_ExternalCertificateManagement");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_ExternalCertificateManagement not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_ExternalCertificateManagement");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_ExternalCertificateManagement not found");
            // OnSettingChanged runs synchronously on the thread that called the setter, after the
            // native write has returned, so a handler that reads this property already sees the
            // new value.
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_ExternalCertificateManagement);
        }
    }

    /// <summary>
    /// An unknown key surfaces as a plain System.Exception carrying the key name, not a more
    /// specific type, so code that wants to recover from it has to catch Exception.
    /// </summary>
    public bool FIPSMode
    {
        get
        {
            var key = GetKeyForName("FreeRDP_FIPSMode");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_FIPSMode not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_FIPSMode");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_FIPSMode not found");
            // Because of the null-conditional Invoke, a set with no subscribers still writes the
            // native value; only the notification is skipped.
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_FIPSMode);
        }
    }

    /// <summary>
    /// In the getter, the key check runs before Ffi.GetSettings, so a missing key throws without
    /// fetching the settings pointer at all.
    /// </summary>
    public bool FastPathInput
    {
        get
        {
            var key = GetKeyForName("FreeRDP_FastPathInput");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_FastPathInput not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_FastPathInput");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_FastPathInput not found");
            // Only a true return from the native setter leads to the Invoke; the bool value passed
            // in is not itself sent to listeners, so they learn which setting changed and must
            // read the property to get its value.
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_FastPathInput);
        }
    }

    /// <summary>
    /// This flag is stored under its own key, separate from FastPathInput. Setting one never
    /// changes the other here, and each raises its own Settings member.
    /// </summary>
    public bool FastPathOutput
    {
        get
        {
            var key = GetKeyForName("FreeRDP_FastPathOutput");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_FastPathOutput not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_FastPathOutput");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_FastPathOutput not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_FastPathOutput);
        }
    }

    /// <summary>
    /// Since no value is cached, two reads in a row can return different results if the native
    /// settings are changed in between.
    /// </summary>
    public bool ForceEncryptedCsPdu
    {
        get
        {
            var key = GetKeyForName("FreeRDP_ForceEncryptedCsPdu");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_ForceEncryptedCsPdu not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_ForceEncryptedCsPdu");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_ForceEncryptedCsPdu not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_ForceEncryptedCsPdu);
        }
    }

    /// <summary>
    /// The event is raised after the successful write, not before. A handler that throws therefore
    /// propagates out of this setter, with the native value already changed.
    /// </summary>
    public bool ForceMultimon
    {
        get
        {
            var key = GetKeyForName("FreeRDP_ForceMultimon");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_ForceMultimon not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_ForceMultimon");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_ForceMultimon not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_ForceMultimon);
        }
    }

    /// <summary>
    /// Worked case: setting false when the native call returns true gives exactly one
    /// OnSettingChanged call carrying Settings.FreeRDP_FrameMarkerCommandEnabled; when the native
    /// call returns false, no call happens.
    /// </summary>
    public bool FrameMarkerCommandEnabled
    {
        get
        {
            var key = GetKeyForName("FreeRDP_FrameMarkerCommandEnabled");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_FrameMarkerCommandEnabled not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_FrameMarkerCommandEnabled");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_FrameMarkerCommandEnabled not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_FrameMarkerCommandEnabled);
        }
    }

    /// <summary>
    /// The setter only writes the native value and raises the event. Nothing in this accessor
    /// resizes or redraws a window, so any visible effect depends on listeners or on native code
    /// that reads the value.
    /// </summary>
    public bool Fullscreen
    {
        get
        {
            var key = GetKeyForName("FreeRDP_Fullscreen");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_Fullscreen not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_Fullscreen");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_Fullscreen not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_Fullscreen);
        }
    }

    /// <summary>
    /// This is the first of several gateway transport flags. Each is an independent boolean key
    /// here, and the accessors enforce no combination among the Arm, Http, Rpc and Udp transport
    /// properties.
    /// </summary>
    public bool GatewayArmTransport
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayArmTransport");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayArmTransport not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayArmTransport");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayArmTransport not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayArmTransport);
        }
    }

    /// <summary>
    /// The mixed-case spelling Tenantid is used exactly as written in both the key string and the
    /// Settings member. Changing only the string would break the lookup, and changing only the
    /// member would break the build.
    /// </summary>
    public bool GatewayAvdUseTenantid
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayAvdUseTenantid");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayAvdUseTenantid not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayAvdUseTenantid");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayAvdUseTenantid not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayAvdUseTenantid);
        }
    }

    /// <summary>
    /// Reading or writing this flag needs a valid native key. An empty or mistyped name string
    /// yields no special handling here beyond the negative-key check.
    /// </summary>
    public bool GatewayBypassLocal
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayBypassLocal");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayBypassLocal not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayBypassLocal");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayBypassLocal not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayBypassLocal);
        }
    }

    /// <summary>
    /// Setting this flag touches only its own key; the transport and credential flags nearby keep
    /// their values unless they are set separately.
    /// </summary>
    public bool GatewayEnabled
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayEnabled");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayEnabled not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayEnabled");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayEnabled not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayEnabled);
        }
    }

    /// <summary>
    /// The long key name must match character for character in all four places it appears: both
    /// GetKeyForName calls and both exception messages.
    /// </summary>
    public bool GatewayHttpExtAuthSspiNtlm
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayHttpExtAuthSspiNtlm");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayHttpExtAuthSspiNtlm not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayHttpExtAuthSspiNtlm");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayHttpExtAuthSspiNtlm not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayHttpExtAuthSspiNtlm);
        }
    }

    /// <summary>
    /// A getter call performs three steps in fixed order: key lookup, negative check, then the
    /// native read with a freshly fetched settings pointer. None of these steps is shared with the
    /// setter.
    /// </summary>
    public bool GatewayHttpTransport
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayHttpTransport");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayHttpTransport not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayHttpTransport");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayHttpTransport not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayHttpTransport);
        }
    }

    /// <summary>
    /// The event argument is a Settings enum member rather than the key returned by GetKeyForName.
    /// Listeners therefore identify the change by the managed member, not by the native key number.
    /// </summary>
    public bool GatewayHttpUseWebsockets
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayHttpUseWebsockets");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayHttpUseWebsockets not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayHttpUseWebsockets");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayHttpUseWebsockets not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayHttpUseWebsockets);
        }
    }

    /// <summary>
    /// Like the other setters, this one raises the event for both true and false writes, so a
    /// listener cannot infer the new value from the event alone.
    /// </summary>
    public bool GatewayIgnoreRedirectionPolicy
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayIgnoreRedirectionPolicy");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayIgnoreRedirectionPolicy not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayIgnoreRedirectionPolicy");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayIgnoreRedirectionPolicy not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayIgnoreRedirectionPolicy);
        }
    }

    /// <summary>
    /// The value goes to the native layer unchanged; there is no validation or dependency check
    /// against GatewayEnabled in this accessor.
    /// </summary>
    public bool GatewayRpcTransport
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayRpcTransport");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayRpcTransport not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayRpcTransport");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayRpcTransport not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayRpcTransport);
        }
    }

    /// <summary>
    /// A negative key throws in both accessors, so reading this flag to test whether it is
    /// supported is not possible without catching the exception.
    /// </summary>
    public bool GatewayUdpTransport
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayUdpTransport");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayUdpTransport not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayUdpTransport");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayUdpTransport not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayUdpTransport);
        }
    }

    /// <summary>
    /// The setter passes value directly to freerdp_settings_set_bool; any refusal by the native
    /// side shows only as a missing event.
    /// </summary>
    public bool GatewayUseSameCredentials
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GatewayUseSameCredentials");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayUseSameCredentials not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GatewayUseSameCredentials");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GatewayUseSameCredentials not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GatewayUseSameCredentials);
        }
    }

    /// <summary>
    /// This flag and GfxAVC444v2 below are separate keys, and enabling one here never sets the
    /// other.
    /// </summary>
    public bool GfxAVC444
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GfxAVC444");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxAVC444 not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GfxAVC444");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxAVC444 not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxAVC444);
        }
    }

    /// <summary>
    /// The trailing v2 is part of both the key string and the Settings member. Listeners
    /// distinguish this flag from GfxAVC444 only by that member.
    /// </summary>
    public bool GfxAVC444v2
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GfxAVC444v2");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxAVC444v2 not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GfxAVC444v2");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxAVC444v2 not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxAVC444v2);
        }
    }

    /// <summary>
    /// Ffi.GetSettings is called anew on every access, so each read or write uses whatever settings
    /// pointer Handle yields at that moment.
    /// </summary>
    public bool GfxH264
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GfxH264");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxH264 not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GfxH264");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxH264 not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxH264);
        }
    }

    /// <summary>
    /// The getter returns the native bool as is; there is no fallback value, so a failed lookup
    /// always ends in an exception rather than false.
    /// </summary>
    public bool GfxPlanar
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GfxPlanar");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxPlanar not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GfxPlanar");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxPlanar not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxPlanar);
        }
    }

    /// <summary>
    /// The Progressive and ProgressiveV2 flags are independent keys; the accessors enforce no
    /// ordering or pairing between them.
    /// </summary>
    public bool GfxProgressive
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GfxProgressive");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxProgressive not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GfxProgressive");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxProgressive not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxProgressive);
        }
    }

    /// <summary>
    /// The property name, key string and Settings member all end in V2 with a capital V, unlike
    /// GfxAVC444v2; the spelling must be kept exactly as written.
    /// </summary>
    public bool GfxProgressiveV2
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GfxProgressiveV2");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxProgressiveV2 not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GfxProgressiveV2");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxProgressiveV2 not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxProgressiveV2);
        }
    }

    /// <summary>
    /// Worked case: if GetKeyForName returns 5 the setter writes key 5 and, on a true result,
    /// raises Settings.FreeRDP_GfxSendQoeAck; if it returns -1 the setter throws before any write.
    /// </summary>
    public bool GfxSendQoeAck
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GfxSendQoeAck");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxSendQoeAck not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GfxSendQoeAck");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxSendQoeAck not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxSendQoeAck);
        }
    }

    /// <summary>
    /// A successful set of this flag raises one event per call, so a loop that writes it repeatedly
    /// produces one notification per iteration.
    /// </summary>
    public bool GfxSmallCache
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GfxSmallCache");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxSmallCache not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GfxSmallCache");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxSmallCache not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxSmallCache);
        }
    }

    /// <summary>
    /// The getter never triggers OnSettingChanged, so polling this flag is free of listener side
    /// effects.
    /// </summary>
    public bool GfxSuspendFrameAck
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GfxSuspendFrameAck");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxSuspendFrameAck not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GfxSuspendFrameAck");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxSuspendFrameAck not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxSuspendFrameAck);
        }
    }

    /// <summary>
    /// As with every setter here, an exception from GetKeyForName or from a handler leaves the
    /// caller without a return status, since the setter has no return value of its own.
    /// </summary>
    public bool GfxThinClient
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GfxThinClient");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxThinClient not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GfxThinClient");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GfxThinClient not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GfxThinClient);
        }
    }

    /// <summary>
    /// The property only stores the flag in the native settings; no keyboard capture is started or
    /// stopped by this accessor itself.
    /// </summary>
    public bool GrabKeyboard
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GrabKeyboard");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GrabKeyboard not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GrabKeyboard");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GrabKeyboard not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GrabKeyboard);
        }
    }

    /// <summary>
    /// This flag is independent of GrabKeyboard. Writing one neither reads nor changes the other,
    /// and each raises its own Settings member.
    /// </summary>
    public bool GrabMouse
    {
        get
        {
            var key = GetKeyForName("FreeRDP_GrabMouse");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GrabMouse not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_GrabMouse");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_GrabMouse not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_GrabMouse);
        }
    }

    /// <summary>
    /// Despite the Has prefix, this flag is writable like the others, and a successful write raises
    /// OnSettingChanged just as for any other setting.
    /// </summary>
    public bool HasExtendedMouseEvent
    {
        get
        {
            var key = GetKeyForName("FreeRDP_HasExtendedMouseEvent");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_HasExtendedMouseEvent not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_HasExtendedMouseEvent");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_HasExtendedMouseEvent not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_HasExtendedMouseEvent);
        }
    }

    /// <summary>
    /// The getter and setter each repeat the lookup rather than sharing a resolved key, so a failed
    /// lookup is reported separately by whichever accessor ran.
    /// </summary>
    public bool HasHorizontalWheel
    {
        get
        {
            var key = GetKeyForName("FreeRDP_HasHorizontalWheel");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_HasHorizontalWheel not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_HasHorizontalWheel");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_HasHorizontalWheel not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_HasHorizontalWheel);
        }
    }

    /// <summary>
    /// The last property follows the same sequence as all the others: resolve the key, reject a
    /// negative key, access the native settings, and notify only on a successful write.
    /// </summary>
    public bool HasMonitorAttributes
    {
        get
        {
            var key = GetKeyForName("FreeRDP_HasMonitorAttributes");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_HasMonitorAttributes not found");
            return Ffi.freerdp_settings_get_bool(Ffi.GetSettings(Handle), key);
        }
        set
        {
            var key = GetKeyForName("FreeRDP_HasMonitorAttributes");
            if (key.ToInt64() < 0) throw new Exception("key FreeRDP_HasMonitorAttributes not found");
            if (Ffi.freerdp_settings_set_bool(Ffi.GetSettings(Handle), key, value)) OnSettingChanged?.Invoke(this, Settings.FreeRDP_HasMonitorAttributes);
        }
    }
}
