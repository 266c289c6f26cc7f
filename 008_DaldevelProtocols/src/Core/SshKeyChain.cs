namespace Daldevel.Protocols.Core;

// The keys tried for public-key authentication: local keys, the keys of the agent and of smartcards. It also answers
// the requests of a forwarded agent channel with these keys.
internal class SshKeyChain
{
    private readonly List<PublicKey> keys = new List<PublicKey>();
    private readonly Upper upper;

    public SshKeyChain(Upper upper)
    {
        this.upper = upper;
    }

    public int Count => keys.Count;

    public async Task<int> AddAgentAsync()
    {
        AgentClient agent = DaldevelProtocols.SshAgentType == SshAgentType.PAGEANT && OperatingSystem.IsWindows()
            ? new PageantClient(upper) : new OpenSshAgentClient(upper);
        var agentKeys = await agent.GetKeysAsync().ConfigureAwait(false);
        foreach (var key in agentKeys)
            Add(key);
        if (upper.VerboseLevel > 0)
            upper.LogVerbose($"Keys found in the agent: {agentKeys.Length}");
        return agentKeys.Length;
    }

    public void AddLocal(PublicKey key) => Add(key);

    public void AddSmartcard(string[] providers)
    {
        var smartcard = new Smartcard(upper);
        foreach (var provider in providers)
            smartcard.AddProvider(provider);
        foreach (var key in smartcard.GetKeys())
            Add(key);
    }

    public PublicKey GetKey(int index) => keys[index];

    // The reply to one agent request (without its length), with its length; null for a request that ends the channel.
    public async Task<WorkBuffer?> ReplyFromRequestAsync(ReadOnlyMemory<byte> request)
    {
        if (request.Length == 0)
            return null;
        var reply = new WorkBuffer(100);
        int mark = reply.StartString();
        int index = 1;
        Span<byte> span = request.ToArray();
        switch (span[0])
        {
            case Ssh.SSH_AGENTC_REQUEST_IDENTITIES:
                reply.WriteSshInt8(Ssh.SSH_AGENT_IDENTITIES_ANSWER);
                reply.WriteSshInt32(keys.Count);
                foreach (var key in keys)
                {
                    key.AppendPublicBlob(reply);
                    reply.WriteSshString(key.Comment ?? string.Empty);
                }
                break;
            case Ssh.SSH_AGENTC_SIGN_REQUEST:
                byte[] keyBlob = span.ReadSshString(ref index).ToArray();
                byte[] data = span.ReadSshString(ref index).ToArray();
                PublicKey? signer = null;
                foreach (var key in keys)
                {
                    var blob = new WorkBuffer(100);
                    key.AppendPublicBlob(blob);
                    if (blob.Span[4..].SequenceEqual(keyBlob))
                        signer = key;
                }
                if (signer == null)
                {
                    reply.WriteSshInt8(Ssh.SSH_AGENT_FAILURE);
                    break;
                }
                reply.WriteSshInt8(Ssh.SSH_AGENT_SIGN_RESPONSE);
                var signature = new WorkBuffer(100);
                await signer.SignAsync(signature, data, upper).ConfigureAwait(false);
                reply.Append(signature.Span);
                break;
            default:
                reply.WriteSshInt8(Ssh.SSH_AGENT_FAILURE);
                break;
        }
        reply.CompleteString(mark);
        return reply;
    }

    private void Add(PublicKey key) => keys.Add(key);
}
