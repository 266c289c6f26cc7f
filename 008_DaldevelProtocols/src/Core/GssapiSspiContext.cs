using System.Runtime.InteropServices;

namespace Daldevel.Protocols.Core;

internal partial class GssapiSspi
{
    private const int ISC_REQ_DELEGATE = 0x00000001;
    private string targetName = string.Empty;

    public override void ProcessResponse(Span<byte> mechanism)
    {
        if (mechanism.Length < 2 || mechanism[0] != OID_TAG || mechanism[1] != mechanism.Length - 2 ||
            Oid.ToString(mechanism[2..].ToArray()) != krb5MechanismOid)
        {
            upper.LogMessage("Badly formed gssapi mechanism");
            throw new FailException(CompletionCode.FAIL);
        }

        int result = QuerySecurityPackageInfo("Kerberos", out SecPkgInfo info);
        if (result != SEC_E_OK)
        {
            upper.LogMessage("Kerberos package not available for SSPI: " + Win32.GetError(result));
            throw new FailException(CompletionCode.FAIL);
        }
        maxTokenSize = info.cbMaxToken;

        result = AcquireCredentialsHandle(null!, "Kerberos", SECPKG_CRED_OUTBOUND, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero,
            IntPtr.Zero, out credHandle, out timeStamp);
        if (result != SEC_E_OK)
        {
            upper.LogMessage("Unable to get SSPI credentials: " + Win32.GetError(result));
            throw new FailException(CompletionCode.FAIL);
        }

        // SSPI names the service "host/server" where GSSAPI says "host@server".
        targetName = qualifiedServerName.Replace('@', '/');
        if (upper.VerboseLevel > 0)
        {
            upper.LogVerbose("Using host principal name: " + targetName);
        }

        flags = ISC_REQ_MUTUAL_AUTH | ISC_REQ_REPLAY_DETECT | ISC_REQ_CONFIDENTIALITY;
        if (upper.Value(0x2d, 0) != 0)
        {
            flags |= ISC_REQ_DELEGATE;
        }

        InitializeContext(Span<byte>.Empty, true);
    }

    public override int ProcessToken(Span<byte> input) => InitializeContext(input, false);

    public override unsafe byte[] GetMic(Span<byte> mic)
    {
        int result = QueryContextAttributes(ref sspiContext, SECPKG_ATTR_SIZES, out SecPkgContext_Sizes sizes);
        if (result != SEC_E_OK)
        {
            upper.LogMessage("Unable to get SSPI context sizes: " + Win32.GetError(result));
            throw new FailException(CompletionCode.FAIL);
        }

        var signature = new byte[sizes.cbMaxSignature];
        fixed (byte* micPointer = mic, signaturePointer = signature)
        {
            Span<SecBuffer> buffers = stackalloc SecBuffer[2];
            buffers[0] = new SecBuffer { cbBuffer = (uint)mic.Length, BufferType = SECBUFFER_DATA, pvBuffer = (IntPtr)micPointer };
            buffers[1] = new SecBuffer { cbBuffer = (uint)signature.Length, BufferType = SECBUFFER_TOKEN, pvBuffer = (IntPtr)signaturePointer };
            var message = new SecBufferDesc { ulVersion = SECBUFFER_VERSION, cBuffers = 2, pBuffers = ref buffers[0] };
            result = MakeSignature(ref sspiContext, 0, ref message, 0);
            if (result != SEC_E_OK)
            {
                upper.LogMessage("Error getting SSPI MIC: " + Win32.GetError(result));
                throw new FailException(CompletionCode.FAIL);
            }

            return signature.AsSpan(0, (int)buffers[1].cbBuffer).ToArray();
        }
    }

    // One step of the context: the server's token in, the next token for the server out (empty once complete).
    private unsafe int InitializeContext(Span<byte> input, bool isFirst)
    {
        var output = new byte[maxTokenSize];
        int result;
        fixed (byte* inputPointer = input, outputPointer = output)
        {
            var outputBuffer = new SecBuffer { cbBuffer = maxTokenSize, BufferType = SECBUFFER_TOKEN, pvBuffer = (IntPtr)outputPointer };
            var outputDesc = new SecBufferDesc { ulVersion = SECBUFFER_VERSION, cBuffers = 1, pBuffers = ref outputBuffer };
            if (isFirst)
            {
                result = InitializeSecurityContext(ref credHandle, IntPtr.Zero, targetName, flags, 0, SECURITY_NATIVE_DREP,
                    IntPtr.Zero, 0, ref sspiContext, ref outputDesc, out _, out timeStamp);
            }
            else
            {
                var inputBuffer = new SecBuffer { cbBuffer = (uint)input.Length, BufferType = SECBUFFER_TOKEN, pvBuffer = (IntPtr)inputPointer };
                var inputDesc = new SecBufferDesc { ulVersion = SECBUFFER_VERSION, cBuffers = 1, pBuffers = ref inputBuffer };
                result = InitializeSecurityContext(ref credHandle, ref sspiContext, targetName, flags, 0, SECURITY_NATIVE_DREP,
                    ref inputDesc, 0, ref sspiContext, ref outputDesc, out _, out timeStamp);
            }

            if (result != SEC_E_OK && result != SEC_I_CONTINUE_NEEDED)
            {
                upper.LogMessage("Error initializing SSPI context: " + Win32.GetError(result));
                throw new FailException(CompletionCode.FAIL);
            }

            token = output.AsSpan(0, (int)outputBuffer.cbBuffer).ToArray();
        }

        return result == SEC_E_OK ? SUCCESS : NEEDS_MORE;
    }
}
