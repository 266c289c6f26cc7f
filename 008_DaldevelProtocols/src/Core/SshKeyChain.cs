namespace Daldevel.Protocols.Core;

// The keys tried for public-key authentication: local keys, the keys of the agent and of smartcards.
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

    private void Add(PublicKey key) => keys.Add(key);
}
