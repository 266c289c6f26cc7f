using System.Collections.ObjectModel;

namespace Daldevel.Protocols.Core;

// A key agent that the SSH client talks to: ssh-agent (OpenSshAgentClient) or Pageant.
internal abstract class AgentClient
{
    public abstract bool IsConnected { get; }

    public abstract Task ConnectAsync();

    public abstract Task<PublicKey[]> GetKeysAsync();

    // Writes the signature of data by the key of blob; flags ask rsa-sha2-256 (2) or rsa-sha2-512 (4).
    public abstract Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> blob, ReadOnlyMemory<byte> data, int flags);
}

// The keys that DAgent shows and manages in an agent.
internal abstract class AgentManager
{
    protected readonly List<DAgent.Key> keys = new();

    protected bool IsKeyInArray(PublicKey key) => keys.Any(k => PublicKey.AreEquals(k.key, key));

    public abstract Task<ReadOnlyCollection<DAgent.Key>> GetKeysAsync();

    // The key added to the agent, null when the key file needs a password that is missing or wrong.
    public abstract Task<DAgent.Key> LoadFromTextAsync(string keyText, string? certText, string? password);

    // Removes one key, or all keys when key is null.
    public abstract Task RemoveKeyAsync(DAgent.Key key);

    public abstract Task StartAsync();

    public abstract Task StopAsync();
}

// A key held by an agent: the agent signs with it.
internal class OpenSshAgentKey : PublicKey
{
    private const int SSH_AGENT_RSA_SHA2_256 = 2;
    private const int SSH_AGENT_RSA_SHA2_512 = 4;

    private readonly PublicKey key;
    private readonly byte[] blob;
    private readonly AgentClient agent;

    public OpenSshAgentKey(PublicKey key, Span<byte> blob, AgentClient agent)
    {
        this.key = key;
        this.blob = blob.ToArray();
        this.agent = agent;
    }

    public override string AlgoName => key.AlgoName;
    public override string AlgoSignatureName => key.AlgoSignatureName;
    internal override PublicKey BaseKey => key.BaseKey;
    public override Certificate Cert => key.Cert;

    public override string Comment
    {
        get => key.Comment;
        set => key.Comment = value;
    }

    public override bool IsCert => key.IsCert;
    public override bool IsSha1 => key.IsSha1;
    public override bool IsSha256 => key.IsSha256;
    public override bool IsSha512 => key.IsSha512;
    public override string NistName => key.NistName;
    public override Provider ProviderType => Provider.AGENT;
    public override string SignatureName => key.SignatureName;
    public override SshKeyType Type => key.Type;
    public override string TypeName => key.TypeName;

    public override void AppendPublicBlob(WorkBuffer buffer) => key.AppendPublicBlob(buffer);

    public override void GetAlgo(out string algo, out int bitcount, out SshKeyType type) => key.GetAlgo(out algo, out bitcount, out type);

    protected override bool IsEqualTo(PublicKey other) => throw new NotImplementedException("can only be called on main key types");

    public override void MakeSha1() => key.MakeSha1();

    public override void MakeSha256() => key.MakeSha256();

    public override void MakeSha512() => key.MakeSha512();

    public override Task SignAsync(WorkBuffer output, ReadOnlyMemory<byte> data, Upper upper)
    {
        var flags = key.Type != SshKeyType.RSA ? 0 : key.IsSha512 ? SSH_AGENT_RSA_SHA2_512 : key.IsSha256 ? SSH_AGENT_RSA_SHA2_256 : 0;
        return agent.SignAsync(output, blob, data, flags);
    }

    public override bool Verify(Span<byte> signature, Span<byte> data) => key.Verify(signature, data);
}
