/*
 * Native interop for GssapiMit: sequential structs that mirror the GSSAPI C structures, plus a
 * DllImport stub bound to the system GSS framework and a Cdecl delegate type with the same
 * signature for each of the ten calls. The constructor stores either the stub or a delegate made
 * from a runtime export in the same field, so each stub and its delegate must keep identical
 * parameter lists. Handles travel as IntPtr, and handles or sets that the library creates or
 * clears are passed by address.
 */
using System.Runtime.InteropServices;

namespace Daldevel.Protocols.Core;

internal partial class GssapiMit
{
    /// <summary>
    /// OID descriptor holding a byte count and a pointer to the content bytes without tag and
    /// length, the form ProcessResponse builds and SetupMechanisms reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct gss_OID
    {
        /// <summary>
        /// Counts bytes, not arcs; the name-type OID in ProcessResponse has 10.
        /// </summary>
        public int length;

        public unsafe byte* elements;
    }

    /// <summary>
    /// Set returned by indicate_mechs. The library owns it until release_oid_set frees it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct gss_OID_set
    {
        /// <summary>
        /// SetupMechanisms walks entries 0 through count minus 1.
        /// </summary>
        public long count;

        /// <summary>
        /// Points at count contiguous gss_OID entries, so elements + i addresses entry i.
        /// </summary>
        public unsafe gss_OID* elements;
    }

    /// <summary>
    /// Length-prefixed buffer used for names, tokens, MICs and status text. Library-filled buffers
    /// are freed with release_buffer, while caller-filled ones point at pinned managed memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct gss_buffer_desc
    {
        /// <summary>
        /// Callers cast this to int for copying and decoding.
        /// </summary>
        public long length;

        /// <summary>
        /// May be null with a zero length, which SafeCopy and SafeGetString treat as empty.
        /// </summary>
        public unsafe byte* value;
    }

    /// <summary>
    /// Used only as a pointer type; ProcessResponse passes null, so its fields are never set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct gss_channel_bindings
    {
        private uint initiator_addrtype;

        private gss_buffer_desc initiator_address;

        private uint acceptor_addrtype;

        private gss_buffer_desc acceptor_address;

        private gss_buffer_desc application_data;
    }

    // OM_uint32 gss_delete_sec_context (
    //                             OM_uint32           * minor_status,
    //                             gss_ctx_id_t        * context_handle,
    //                             gss_buffer_t         output_token)
    [DllImport("/System/Library/Frameworks/GSS.framework/GSS", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "gss_delete_sec_context")]
    private static extern unsafe uint DeleteSecContextIos(out uint minorStatus, IntPtr* contextHandle,
        IntPtr outputToken);

    /// <summary>
    /// The context is taken by address so the library can delete and clear it; Close passes a zero
    /// output token and zeroes gssContext itself.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate uint DeleteSecContextDelegate(out uint minorStatus,
        IntPtr* contextHandle, IntPtr outputToken);

    // OM_uint32 gss_display_status(
    //                       OM_uint32 *minor_status,
    //                       OM_uint32 status_value,
    //                       int status_type,
    //                       const gss_OID mech_type,
    //                       OM_uint32 *message_content,
    //                       gss_buffer_t status_string)
    [DllImport("/System/Library/Frameworks/GSS.framework/GSS", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "gss_display_status")]
    private static extern unsafe uint DisplayStatusIos(out uint minorStatus, uint statusValue, int statusType,
        gss_OID* mechType, out uint messageContent, gss_buffer_desc* statusString);

    /// <summary>
    /// messageContent supports repeated calls for multi-part messages; LogStatus discards it after
    /// one call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private unsafe delegate uint DisplayStatusDelegate(out uint minorStatus, uint statusValue, int statusType,
        gss_OID* mechType, out uint messageContent, gss_buffer_desc* statusString);

    // OM_uint32 gss_get_mic (
    //                       OM_uint32 * minor_status,
    //                       gss_ctx_id_t context_handle,
    //                       gss_qop_t qop_req,
    //                       const gss_buffer_t message_buffer,
    //                       gss_buffer_t message_token)
    [DllImport("/System/Library/Frameworks/GSS.framework/GSS", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "gss_get_mic")]
    private static extern unsafe uint GetMicIos(out uint minorStatus, IntPtr contextHandle, uint qopReq,
        gss_buffer_desc* messageBuffer, gss_buffer_desc* messageToken);

    /// <summary>
    /// The context goes by value since signing does not replace it, and messageToken receives a
    /// library-allocated MIC that GetMic releases.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private unsafe delegate uint GetMicDelegate(out uint minorStatus, IntPtr contextHandle, uint qopReq,
        gss_buffer_desc* messageBuffer, gss_buffer_desc* messageToken);

    // OM_uint32 gss_import_name (
    //                            OM_uint32            * minor_status,
    //                            const gss_buffer_t     input_name_buffer,
    //                            const gss_OID          input_name_type,
    //                            gss_name_t           * output_name)
    [DllImport("/System/Library/Frameworks/GSS.framework/GSS", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "gss_import_name")]
    private static extern unsafe uint ImportNameIos(out uint minorStatus, gss_buffer_desc* inputNameBuffer,
        gss_OID* inputNameType, out IntPtr outputName);

    /// <summary>
    /// ProcessResponse writes outputName straight into serverName.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate uint ImportNameDelegate(out uint minorStatus, gss_buffer_desc* inputNameBuffer,
        gss_OID* inputNameType, out IntPtr outputName);

    // OM_uint32 gss_indicate_mechs (
    //                       OM_uint32  * minor_status,
    //                       gss_OID_set  * mech_set)
    [DllImport("/System/Library/Frameworks/GSS.framework/GSS", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "gss_indicate_mechs")]
    private static extern unsafe uint IndicateMechsIos(out uint minorStatus, gss_OID_set** mechSet);

    /// <summary>
    /// The library writes the address of a set it allocates into the caller's gss_OID_set*
    /// variable.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate uint IndicateMechsDelegate(out uint minorStatus, gss_OID_set** mechSet);

    // OM_uint32 gss_init_sec_context (
    //                            OM_uint32            * minor_status,
    //                            const gss_cred_id_t    initiator_cred_handle,
    //                            gss_ctx_id_t         * context_handle,
    //                            const gss_name_t       target_name,
    //                            const gss_OID          mech_type,
    //                            uint32     req_flags,
    //                            OM_uint32              time_req,
    //                            const gss_channel_bindings_t
    //                            input_chan_bindings,
    //                            const gss_buffer_t     input_token,
    //                            gss_OID              * actual_mech_type,
    //                            gss_buffer_t           output_token,
    //                            OM_uint32            * ret_flags,
    //                            OM_uint32            * time_rec)
    [DllImport("/System/Library/Frameworks/GSS.framework/GSS", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "gss_init_sec_context")]
    private static extern unsafe uint InitSecContextIos(out uint minorStatus,
        IntPtr initiatorCredHandle, IntPtr* contextHandle, IntPtr targetName, gss_OID* inputMechType,
        uint reqFlags, uint timeReq, gss_channel_bindings* inputChanBindings, gss_buffer_desc* inputToken,
        gss_OID** actualMechType, gss_buffer_desc* outputToken, out uint retFlags, out uint timeRec);

    /// <summary>
    /// The context handle is passed by address because the call creates it. ProcessResponse passes
    /// null for channel bindings and the actual mechanism.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate uint InitSecContextDelegate(out uint minorStatus, IntPtr initiatorCredHandle,
        IntPtr* contextHandle, IntPtr targetName, gss_OID* inputMechType, uint reqFlags, uint timeReq,
        gss_channel_bindings* inputChanBindings, gss_buffer_desc* inputToken, gss_OID** actualMechType,
        gss_buffer_desc* outputToken, out uint retFlags, out uint timeRec);

    // OM_uint32 gss_inquire_saslname_for_mech (
    //                       OM_uint32  * minor_status,
    //                       const gss_OID  desired_mech,
    //                       gss_buffer_t  sasl_mech_name,
    //                       gss_buffer_t  mech_name,
    //                       gss_buffer_t  mech_description)
    [DllImport("/System/Library/Frameworks/GSS.framework/GSS", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "gss_inquire_saslname_for_mech")]
    private static extern unsafe uint InquireSaslNameForMechIos(out uint minorStatus,
        gss_OID* desiredMech, gss_buffer_desc* saslMechName, gss_buffer_desc* mechName,
        gss_buffer_desc* mechDescription);

    /// <summary>
    /// Each non-null buffer pointer receives library-allocated text that must be released;
    /// GetMechName passes null for the SASL name.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate uint InquireSaslNameForMechDelegate(out uint minorStatus,
        gss_OID* desiredMech, gss_buffer_desc* saslMechName, gss_buffer_desc* mechName,
        gss_buffer_desc* mechDescription);

    /// <summary>
    /// Frees storage a library call placed in a buffer descriptor; every caller in GssapiMit does
    /// this in a finally block.
    /// </summary>
    [DllImport("/System/Library/Frameworks/GSS.framework/GSS", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "gss_release_buffer")]
    private static extern unsafe uint ReleaseBufferIos(out uint minorStatus, gss_buffer_desc* buffer);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate uint ReleaseBufferDelegate(out uint minorStatus, gss_buffer_desc* buffer);

    // OM_uint32 gss_release_name (
    //                             OM_uint32           * minor_status,
    //                             gss_name_t          * input_name)
    [DllImport("/System/Library/Frameworks/GSS.framework/GSS", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "gss_release_name")]
    private static extern unsafe uint ReleaseNameIos(out uint minorStatus, IntPtr* inputName);

    /// <summary>
    /// Takes the name by address, so Close copies serverName to a local first.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate uint ReleaseNameDelegate(out uint minorStatus, IntPtr* inputName);

    // OM_uint32 gss_release_oid_set(OM_uint32 * minor_status,
    //                               gss_OID_set * set)
    [DllImport("/System/Library/Frameworks/GSS.framework/GSS", CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "gss_release_oid_set")]
    private static extern unsafe uint ReleaseOidSetIos(out uint minorStatus, gss_OID_set** set);

    /// <summary>
    /// Takes the address of the set pointer, the form SetupMechanisms passes as &amp;mechSetPtr.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal unsafe delegate uint ReleaseOidSetDelegate(out uint minorStatus, gss_OID_set** set);
}
