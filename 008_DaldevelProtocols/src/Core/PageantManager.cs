using System.Collections.ObjectModel;
using System.Runtime.Versioning;

namespace Daldevel.Protocols.Core;

// The keys of Pageant for DAgent, on Windows when SshAgentType is PAGEANT. Pageant loads and drops its keys itself:
// the client lists them and signs with them.
[SupportedOSPlatform("windows")]
internal class PageantManager : AgentManager
{
    private readonly PageantClient agent;

    public PageantManager(Upper upper)
    {
        agent = new PageantClient(upper);
    }

    public override async Task<ReadOnlyCollection<DAgent.Key>> GetKeysAsync()
    {
        var externalKeys = await agent.GetKeysAsync();
        keys.RemoveAll(k => !externalKeys.Any(e => PublicKey.AreEquals(e, k.key)));
        foreach (var externalKey in externalKeys)
        {
            if (!IsKeyInArray(externalKey))
                keys.Add(new DAgent.Key(externalKey) { isExternal = true });
        }

        return keys.AsReadOnly();
    }

    public override Task<DAgent.Key> LoadFromTextAsync(string keyText, string? certText, string? password) =>
        throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "Pageant loads its keys itself");

    public override Task RemoveKeyAsync(DAgent.Key key) =>
        throw new FailException(CompletionCode.FAIL_NOT_IMPLEMENTED, "Pageant removes its keys itself");

    public override async Task StartAsync()
    {
        await agent.ConnectAsync();
        await GetKeysAsync();
    }

    public override Task StopAsync()
    {
        agent.Dispose();
        keys.Clear();
        return Task.CompletedTask;
    }
}
