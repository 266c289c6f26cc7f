/*
 * Shared base for the GSSAPI clients. It fixes the upper object and server name at construction
 * and exposes the protected oids list and token buffer through Oids and Token, which subclasses
 * fill. SUCCESS and NEEDS_MORE sit alongside ProcessToken's int result.
 */
namespace Daldevel.Protocols.Core;

internal abstract class Gssapi
{
    public List<string> Oids => oids;

    public byte[] Token => token;

    public const int NEEDS_MORE = 1;
    public const int SUCCESS = 0;
    protected const byte OID_TAG = 6;
    protected List<string> oids = new List<string>();
    protected string qualifiedServerName;
    protected byte[] token = Array.Empty<byte>();
    protected Upper upper;

    protected Gssapi(Upper upper, string qualifiedServerName)
    {
        this.qualifiedServerName = qualifiedServerName;
        this.upper = upper;
    }

    public abstract void Close();
    public abstract void SetupMechanisms();
    public abstract void ProcessResponse(Span<byte> mechanism);
    public abstract int ProcessToken(Span<byte> token);
    public abstract byte[] GetMic(Span<byte> mic);
}
