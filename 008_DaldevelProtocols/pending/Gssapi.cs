// Placeholder for step 3: the GSSAPI mechanisms (src/Core/GssapiMit.cs, GssapiMitDelegates.cs, GssapiSspi.cs) that
// Ssh's gssapi-with-mic authentication asks for. They belong to issue 7 [SSH security devices], which deletes this
// file; until then no mechanism is found and that authentication is skipped.
namespace Daldevel.Protocols.Core;

internal class GssapiMit : Gssapi
{
    protected GssapiMit(Upper upper, string qualifiedServerName)
        : base(upper, qualifiedServerName)
    {
    }

    public static GssapiMit? GetInstance(Upper upper, string qualifiedServerName) => null;

    public override void Close() { }
    public override void SetupMechanisms() => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);
    public override void ProcessResponse(Span<byte> mechanism) => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);
    public override int ProcessToken(Span<byte> token) => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);
    public override byte[] GetMic(Span<byte> mic) => throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED);
}

internal class GssapiSspi : GssapiMit
{
    public GssapiSspi(Upper upper, string qualifiedServerName)
        : base(upper, qualifiedServerName)
    {
        throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "SSPI is not in this build yet");
    }
}
