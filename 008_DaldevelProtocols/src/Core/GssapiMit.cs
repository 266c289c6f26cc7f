/*
 * Runs a client GSSAPI exchange through a native GSSAPI library. The constructor binds ten entry
 * points, either to DllImport stubs on iOS or to exports of a library loaded at runtime, and
 * GetInstance turns any setup failure into null. SetupMechanisms fills oids with the available
 * mechanisms. ProcessResponse takes the server's chosen mechanism, imports the host-based server
 * name, starts the security context and leaves the first output in token, and GetMic then signs
 * data with that context. serverName, gssContext and libHandle hold native resources that persist
 * across calls, and Close releases them with the library freed last.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Protocols.Core;

internal partial class GssapiMit : Gssapi
{
    private const int GSS_C_CALLING_ERROR_MASK = 0xFF;

    private const int GSS_C_CALLING_ERROR_OFFSET = 24;

    private const int GSS_C_QOP_DEFAULT = 0;

    private const int GSS_C_ROUTINE_ERROR_MASK = 0xFF;

    private const int GSS_C_ROUTINE_ERROR_OFFSET = 16;

    private const int GSS_S_COMPLETE = 0;

    // Context flags for init_sec_context:
    private const int GSS_C_MUTUAL_FLAG = 2;
    private const int GSS_C_INTEG_FLAG = 32;
    private const int GSS_C_DELEG_FLAG = 1;
    /// <summary>
    /// Set in ProcessResponse: mutual (2) plus integrity (32) gives 34, or 35 when delegation (1)
    /// is added.
    /// </summary>
    private uint flags;
    /// <summary>
    /// Native context from init_sec_context, which GetMic signs with and Close deletes; zero means
    /// no context exists.
    /// </summary>
    private IntPtr gssContext;
    /// <summary>
    /// Stays zero on iOS, where the stubs are bound instead, so Close frees no library there.
    /// </summary>
    private IntPtr libHandle;
    /// <summary>
    /// Imported target name written by import_name in ProcessResponse and released in Close.
    /// </summary>
    private IntPtr serverName;
    private readonly DeleteSecContextDelegate delete_sec_context;
    private readonly DisplayStatusDelegate display_status;
    private readonly GetMicDelegate get_mic;
    private readonly ImportNameDelegate import_name;
    private readonly IndicateMechsDelegate indicate_mechs;
    private readonly InitSecContextDelegate init_sec_context;
    private readonly InquireSaslNameForMechDelegate inquire_saslname_for_mech;
    private readonly ReleaseBufferDelegate release_buffer;
    private readonly ReleaseNameDelegate release_name;
    private readonly ReleaseOidSetDelegate release_oid_set;

    /// <summary>
    /// Content bytes of the mechanism OID (tag and length removed) chosen in ProcessResponse. It is
    /// empty until then, and LogStatus then passes a zero-length OID.
    /// </summary>
    private byte[] selectedOid = Array.Empty<byte>();

    private unsafe GssapiMit(string path, Upper upper, string qualifiedServerName)
        : base(upper, qualifiedServerName)
    {
        // On iOS no library is loaded, and each field is bound to its statically declared stub.
        if (OperatingSystem.IsIOS())
        {
            delete_sec_context = DeleteSecContextIos;
            display_status = DisplayStatusIos;
            get_mic = GetMicIos;
            import_name = ImportNameIos;
            indicate_mechs = IndicateMechsIos;
            init_sec_context = InitSecContextIos;
            inquire_saslname_for_mech = InquireSaslNameForMechIos;
            release_buffer = ReleaseBufferIos;
            release_name = ReleaseNameIos;
            release_oid_set = ReleaseOidSetIos;

            return;
        }

        // A null path falls back to a per-OS default. Other platforms throw here, which
        // GetInstance turns into null.
        path ??= OperatingSystem.IsWindows() ? @"C:\Program Files\MIT\Kerberos\bin\gssapi64.dll" :
            OperatingSystem.IsMacOS() ? @"/System/Library/Frameworks/GSS.framework/GSS" :
            OperatingSystem.IsLinux() ? @"libgssapi_krb5.so.2" :
            OperatingSystem.IsAndroid() ? @"libgssapi_krb5.so" :
            throw new Exception("Unsupported Operating System");
        try
        {
            // If any export lookup fails, the handle is freed before rethrowing so a failed
            // construction leaves nothing loaded. A load failure has no handle to free and only
            // logs.
            libHandle = NativeLibrary.Load(path);
            delete_sec_context = Marshal.GetDelegateForFunctionPointer<DeleteSecContextDelegate>(NativeLibrary.GetExport(libHandle, "gss_delete_sec_context"));
            display_status = Marshal.GetDelegateForFunctionPointer<DisplayStatusDelegate>(NativeLibrary.GetExport(libHandle, "gss_display_status"));
            get_mic = Marshal.GetDelegateForFunctionPointer<GetMicDelegate>(NativeLibrary.GetExport(libHandle, "gss_get_mic"));
            import_name = Marshal.GetDelegateForFunctionPointer<ImportNameDelegate>(NativeLibrary.GetExport(libHandle, "gss_import_name"));
            indicate_mechs = Marshal.GetDelegateForFunctionPointer<IndicateMechsDelegate>(NativeLibrary.GetExport(libHandle, "gss_indicate_mechs"));
            init_sec_context = Marshal.GetDelegateForFunctionPointer<InitSecContextDelegate>(NativeLibrary.GetExport(libHandle, "gss_init_sec_context"));
            inquire_saslname_for_mech = Marshal.GetDelegateForFunctionPointer<InquireSaslNameForMechDelegate>(NativeLibrary.GetExport(libHandle, "gss_inquire_saslname_for_mech"));
            release_buffer = Marshal.GetDelegateForFunctionPointer<ReleaseBufferDelegate>(NativeLibrary.GetExport(libHandle, "gss_release_buffer"));
            release_name = Marshal.GetDelegateForFunctionPointer<ReleaseNameDelegate>(NativeLibrary.GetExport(libHandle, "gss_release_name"));
            release_oid_set = Marshal.GetDelegateForFunctionPointer<ReleaseOidSetDelegate>(NativeLibrary.GetExport(libHandle, "gss_release_oid_set"));
        }
        catch (DllNotFoundException)
        {
            this.upper.LogMessage("Unable to load lib for GSSAPI: " + path);
            throw;
        }
        catch (EntryPointNotFoundException e)
        {
            this.upper.LogMessage("Unable to load symbol for GSSAPI: " + e.Message);
            NativeLibrary.Free(libHandle);
            libHandle = IntPtr.Zero;
            throw;
        }
    }

    /// <summary>
    /// Each handle is copied to a local because the release calls take its address, and each field
    /// is zeroed afterwards so a second Close does nothing. The library goes last because every
    /// bound delegate points into it.
    /// </summary>
    public override unsafe void Close()
    {
        if (serverName != IntPtr.Zero)
        {
            IntPtr localName = serverName;
            release_name(out uint _, &localName);

            serverName = IntPtr.Zero;
        }

        if (gssContext != IntPtr.Zero)
        {
            IntPtr context = gssContext;
            delete_sec_context(out uint _, &context, IntPtr.Zero);

            gssContext = IntPtr.Zero;
        }

        if (libHandle != IntPtr.Zero)
        {
            NativeLibrary.Free(libHandle);

            libHandle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// On Windows, an InstallDir registry value gives bin\gssapi64.dll under that folder; otherwise
    /// path stays null and the constructor picks a default. Any exception from construction,
    /// including unsupported OS or load failures, yields null.
    /// </summary>
    public static GssapiMit? GetInstance(Upper upper, string qualifiedServerName)
    {
        string? path = null;

        if (OperatingSystem.IsWindows())
        {
            using var keyV64 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MIT\Kerberos");
            if (keyV64 is not null)
            {
                if (keyV64.GetValue("InstallDir") is string installDir)
                {
                    path = Path.Combine(installDir, @"bin\gssapi64.dll");
                }
            }
        }

        try
        {
            return new GssapiMit(path, upper, qualifiedServerName);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The sasl-name slot is passed null, so the first string returned is the mechanism name and
    /// the second is its description. Both buffers are released in finally, also when the call
    /// fails and FailException is thrown.
    /// </summary>
    private unsafe (string, string) GetMechName(gss_OID* oid)
    {
        gss_buffer_desc shortName = default;
        gss_buffer_desc longName = default;

        try
        {
            uint result = inquire_saslname_for_mech(out uint minorStatus, oid, null, &shortName, &longName);

            if (GSS_ERROR(result))
            {
                LogStatus("Error getting GSSAPI MIC", result, minorStatus);

                throw new FailException(CompletionCode.FAIL);
            }

            string shortString = SafeGetString(shortName.value, (int)shortName.length);
            string longString = SafeGetString(longName.value, (int)longName.length);

            return (shortString, longString);
        }
        finally
        {
            release_buffer(out uint _, &shortName);
            release_buffer(out uint _, &longName);
        }
    }

    /// <summary>
    /// Wraps the pinned input as a gss_buffer_desc and signs it with gssContext at the default
    /// protection, so it needs the context that ProcessResponse created. An empty span gives a null
    /// pointer with length zero. The native MIC is copied into a managed array before the finally
    /// releases it.
    /// </summary>
    public override unsafe byte[] GetMic(Span<byte> micInput)
    {
        fixed (byte* messagePointer = &micInput.GetPinnableReference())
        {
            gss_buffer_desc message = new()
            {
                length = micInput.Length,
                value = messagePointer,
            };

            gss_buffer_desc micBuffer = default;

            try
            {
                uint result = get_mic(out uint minStatus, gssContext, GSS_C_QOP_DEFAULT, &message, &micBuffer);

                if (GSS_ERROR(result))
                {
                    LogStatus("Error getting GSSAPI MIC", result, minStatus);

                    throw new FailException(CompletionCode.FAIL);
                }

                var mic = new byte[micBuffer.length];
                SafeCopy((IntPtr)micBuffer.value, mic, 0, (int)micBuffer.length);
                return mic;
            }
            finally
            {
                release_buffer(out uint _, &micBuffer);
            }
        }
    }

    /// <summary>
    /// Passes 1 with the major code and 2 with the minor code, along with selectedOid as the
    /// mechanism. The message-context output is discarded, so each code yields one message, logged
    /// as "message: major text (minor text)". Both text buffers are released in finally.
    /// </summary>
    private unsafe void LogStatus(string message, uint status, uint minStatus)
    {
        fixed (byte* oidPointer = selectedOid)
        {
            gss_OID oid = new()
            {
                length = selectedOid.Length,
                elements = oidPointer,
            };

            gss_buffer_desc statusString = new();
            gss_buffer_desc minStatusString = new();

            try
            {
                display_status(out uint _, status, 1, &oid, out _, &statusString);
                display_status(out uint _, minStatus, 2, &oid, out _, &minStatusString);

                string logString = $"{message}: {SafeGetString(statusString.value, (int)statusString.length)} ({SafeGetString(minStatusString.value, (int)minStatusString.length)})";

                upper.LogMessage(logString);
            }
            finally
            {
                release_buffer(out uint _, &statusString);
                release_buffer(out uint _, &minStatusString);
            }
        }
    }

    /// <summary>
    /// Tests only the calling-error and routine-error bytes. The mask is 0xFF&lt;&lt;24 |
    /// 0xFF&lt;&lt;16 = 0xFFFF0000, so 0x00010000 counts as an error while 0x00000001, with only
    /// low bits set, does not.
    /// </summary>
    private static bool GSS_ERROR(uint x) =>
        (x & (((uint)(GSS_C_CALLING_ERROR_MASK) << GSS_C_CALLING_ERROR_OFFSET) |
            ((uint)(GSS_C_ROUTINE_ERROR_MASK) << GSS_C_ROUTINE_ERROR_OFFSET))) != 0;

    public override unsafe void ProcessResponse(Span<byte> mechanism)
    {
        // Accepts only tag 0x06 with a single length byte equal to the rest of the span. For
        // example, 06 09 followed by nine bytes passes and yields a nine-byte selectedOid, while a
        // long-form length such as 81 80 fails because 0x81 never equals the remaining count.
        if (mechanism[0] != 0x06 ||
            mechanism[1] != (mechanism.Length - 2))
        {
            upper.LogMessage("Badly formed gssapi mechanism");

            throw new FailException(CompletionCode.FAIL);
        }

        selectedOid = mechanism[2..].ToArray();

        if (upper.VerboseLevel > 0)
        {
            upper.LogVerbose("Using host principal name: " + qualifiedServerName);
        }

        // The buffer carries its own length, so no terminator is appended.
        var targetNameBytes = Encoding.UTF8.GetBytes(qualifiedServerName);

        // Construct the OID for the name type of the target name.

        /* OID for GSS_C_NT_HOSTBASED_SERVICE {iso(1) member-body(2) us(840) mit(113554) infosys(1) gssapi(2) generic(1) service_name(4) }. */
        byte[] krb5PrincipalElements = [0x2A, 0x86, 0x48, 0x86, 0xF7, 0x12, 0x01, 0x02, 0x01, 0x04]; // 1.2.840.113554.1.2.1.4
        // The arrays stay pinned for the whole block because import_name and init_sec_context read
        // through these pointers.
        fixed (byte* targetNamePointer = selectedOid, krb5PrincipalPointer = targetNameBytes, krb5PrincipalElementsPointer = krb5PrincipalElements)
        {
            gss_OID mechanismOid = new gss_OID()
            {
                length = selectedOid.Length,
                elements = targetNamePointer,
            };
            // A length of 10 matches the byte count of the array above.
            gss_OID krb5PrincipalOid = new gss_OID()
            {
                length = 10,
                elements = (byte*)Marshal.UnsafeAddrOfPinnedArrayElement(krb5PrincipalElements, 0),
            };

            // gss_buffer_t's value may be null if length is zero
            gss_buffer_desc targetNameBuffer = new()
            {
                value = krb5PrincipalPointer,
                length = targetNameBytes.Length
            };

            if (upper.VerboseLevel > 0)
            {
                var (shortName, longName) = GetMechName(&mechanismOid);
                StringBuilder mechString = new StringBuilder("Selected mechanism: ");

                if (shortName.Length > 0)
                {
                    mechString.Append(shortName + " " + longName + " ");
                }

                mechString.Append(" " + Oid.ToString(selectedOid));

                upper.LogVerbose(mechString.ToString());
            }

            // The name is written straight into serverName, so Close releases it even if a later
            // step throws.
            uint result = import_name(out uint minStatus, &targetNameBuffer, &krb5PrincipalOid, out serverName);

            if (GSS_ERROR(result))
            {
                LogStatus("Error importing name for GSSAPI context", result, minStatus);

                throw new FailException(CompletionCode.FAIL);
            }

            // Setup flags for init_sec_context:
            flags = GSS_C_MUTUAL_FLAG | GSS_C_INTEG_FLAG;

            // A nonzero value from upper.Value adds delegation to the requested flags.
            if (upper.Value(0x2d, 0) != 0)
            {
                flags |= GSS_C_DELEG_FLAG;
            }

            gssContext = IntPtr.Zero;

            gss_buffer_desc inputToken = default;
            gss_buffer_desc outputToken = default;

            try
            {
                // Starts from a zero handle with default credentials and an empty input token. The
                // handle is stored in gssContext before the error check, so Close deletes whatever
                // handle the call left.
                IntPtr context = new();
                result = init_sec_context(out minStatus, IntPtr.Zero, &context, serverName, &mechanismOid,
                    flags, GSS_C_QOP_DEFAULT, null, &inputToken, null, &outputToken, out _, out _);
                gssContext = context;

                if (GSS_ERROR(result))
                {
                    LogStatus("Error initializing GSSAPI context", result, minStatus);

                    throw new FailException(CompletionCode.FAIL);
                }

                // Only outputToken is released, since the library never fills inputToken.
                token = new byte[outputToken.length];

                SafeCopy((IntPtr)outputToken.value, token, 0, (int)outputToken.length);
            }
            finally
            {
                release_buffer(out uint _, &outputToken);
            }
        }
    }

    /// <summary>
    /// Returns without copying for a null pointer or zero length, so an empty native buffer yields
    /// the already-allocated empty array.
    /// </summary>
    private static void SafeCopy(IntPtr source, byte[] destination, int index, int length)
    {
        if (source == IntPtr.Zero || length == 0)
        {
            return;
        }
        Marshal.Copy(source, destination, index, length);
    }

    /// <summary>
    /// Decodes exactly length bytes as UTF-8 without looking for a terminator; a null or
    /// zero-length buffer gives an empty string.
    /// </summary>
    private static unsafe string SafeGetString(byte* value, int length)
    {
        if (value == null || length == 0)
        {
            return string.Empty;
        }

        return Encoding.UTF8.GetString(value, length);
    }

    /// <summary>
    /// Any nonzero major status counts as failure here. oids is cleared only after success and
    /// refilled in place, so a list obtained earlier from Oids sees the new contents. The native
    /// set is released in finally.
    /// </summary>
    public override unsafe void SetupMechanisms()
    {
        gss_OID_set* mechSetPtr;
        uint result;
        uint minStatus;

        try
        {
            result = indicate_mechs(out minStatus, &mechSetPtr);

            if (result != SUCCESS)
            {
                LogStatus("Unable to get GSSAPI mechanisms", result, minStatus);

                throw new FailException(CompletionCode.FAIL);
            }

            oids.Clear();

            if (upper.VerboseLevel > 0)
            {
                upper.LogVerbose("Available mechanisms for GSSAPI:");
            }

            var mechSet = *mechSetPtr;
            // Each OID's bytes are copied out before the finally frees the set they live in.
            for (var i = 0; i < mechSet.count; ++i)
            {
                var oidPtr = mechSet.elements + i;
                var oidElements = new byte[oidPtr->length];
                SafeCopy((IntPtr)oidPtr->elements, oidElements, 0, oidPtr->length);

                var strOid = Oid.ToString(oidElements);

                if (upper.VerboseLevel > 0)
                {
                    var (shortName, longName) = GetMechName(oidPtr);

                    if (shortName.Length > 0)
                    {
                        upper.LogVerbose($"    {shortName} {longName} {strOid}");
                    }
                    else
                    {
                        upper.LogVerbose("    " + strOid);
                    }
                }

                oids.Add(strOid);
            }
        }
        finally
        {
            // dispose of oidSet in a finally block
            release_oid_set(out uint relMinStatus, &mechSetPtr);
        }
    }
}
