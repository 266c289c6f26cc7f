namespace Daldevel.Protocols.Core;

internal partial class GssapiMit
{
    // Continues the context with the server's token; the next token for the server, empty once the context is complete.
    public override unsafe int ProcessToken(Span<byte> input)
    {
        fixed (byte* inputPointer = input, oidPointer = selectedOid)
        {
            gss_OID mechanismOid = new()
            {
                length = selectedOid.Length,
                elements = oidPointer,
            };
            gss_buffer_desc inputToken = new()
            {
                length = input.Length,
                value = inputPointer,
            };
            gss_buffer_desc outputToken = default;

            try
            {
                IntPtr context = gssContext;
                uint result = init_sec_context(out uint minStatus, IntPtr.Zero, &context, serverName, &mechanismOid,
                    flags, GSS_C_QOP_DEFAULT, null, &inputToken, null, &outputToken, out _, out _);
                gssContext = context;

                if (GSS_ERROR(result))
                {
                    LogStatus("Error continuing GSSAPI context", result, minStatus);

                    throw new FailException(CompletionCode.FAIL);
                }

                token = new byte[outputToken.length];

                SafeCopy((IntPtr)outputToken.value, token, 0, (int)outputToken.length);

                return result == GSS_S_COMPLETE ? SUCCESS : NEEDS_MORE;
            }
            finally
            {
                release_buffer(out uint _, &outputToken);
            }
        }
    }
}
