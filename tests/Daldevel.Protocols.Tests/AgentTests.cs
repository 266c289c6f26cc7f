using System.Diagnostics;
using Xunit;

namespace Daldevel.Protocols.Tests;

// DAgent over the socket of Debian's ssh-agent, checked with ssh-add on the same socket. In the collection of the SSH
// tests, which point SSH_AUTH_SOCK at an agent of their own.
[Collection("ssh")]
public sealed class AgentTests : IDisposable
{
    private const string Password = "secret pass";
    private readonly string dir = Directory.CreateTempSubdirectory("agent").FullName;
    private readonly string socket;
    private readonly Process agent;
    private readonly string? previousSocket = Environment.GetEnvironmentVariable("SSH_AUTH_SOCK");

    public AgentTests()
    {
        PumpContext.Init();
        socket = Path.Combine(dir, "agent.sock");
        agent = Process.Start(new ProcessStartInfo("ssh-agent", ["-D", "-a", socket]) { RedirectStandardOutput = true })!;
        for (var i = 0; i < 100 && !File.Exists(socket); i++)
        {
            Thread.Sleep(50);
        }

        Environment.SetEnvironmentVariable("SSH_AUTH_SOCK", socket);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("SSH_AUTH_SOCK", previousSocket);
        agent.Kill();
        agent.WaitForExit();
        Directory.Delete(dir, true);
    }

    internal string SshAdd(params string[] args)
    {
        var info = new ProcessStartInfo("ssh-add") { RedirectStandardOutput = true, RedirectStandardError = true };
        info.Environment["SSH_AUTH_SOCK"] = socket;
        foreach (var arg in args)
        {
            info.ArgumentList.Add(arg);
        }

        using var process = Process.Start(info)!;
        var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    private string NewKey(string type, string password, string name)
    {
        var path = Path.Combine(dir, name);
        KeyTests.Run("ssh-keygen", "-q", "-t", type, "-N", password, "-C", name, "-f", path);
        return path;
    }

    // The MD5 fingerprints that ssh-add lists, in DAgent.Key's form (hex without colons).
    private string[] Listed() => SshAdd("-l", "-E", "md5").Split('\n', StringSplitOptions.RemoveEmptyEntries)
        .Where(l => l.Contains("MD5:")).Select(l => l.Split(' ')[1][4..].Replace(":", "").ToUpperInvariant()).Order().ToArray();

    // DAgent's fingerprints of the keys without a certificate.
    private static HashSet<string> Fingerprints() => DAgent.GetKeyList().Where(k => k.Comment != "file").Select(k => k.Fingerprint).ToHashSet();

    [Fact]
    public void AddsListsRemovesAndStops()
    {
        var external = NewKey("ecdsa", "", "external");
        SshAdd(external);
        var file = NewKey("ed25519", Password, "file");
        var ca = NewKey("ed25519", "", "ca");
        KeyTests.Run("ssh-keygen", "-q", "-s", ca, "-I", "id", "-n", "user", file + ".pub");
        var text = File.ReadAllText(NewKey("rsa", "", "text"));
        var asked = new List<string?>();
        DAgent.NeedSecretStringHandler ask = (path, info) =>
        {
            asked.Add(path);
            return new SecretString(Password);
        };

        DAgent.ActionOnClose = DAgent.CloseMode.KEEP_EXTERNAL;
        DAgent.NeedKeyPassword += ask;
        try
        {
            DAgent.Create();
            DAgent.Start();
            Assert.True(DAgent.IsRunning);
            Assert.Single(DAgent.GetKeyList(), k => k.Comment == "external");

            Assert.Equal(CompletionCode.Success, DAgent.AddKeyFromFile(file));
            Assert.Equal([file], asked);
            Assert.Equal(CompletionCode.Success, DAgent.AddKeyFromText(text, "inline"));
            Assert.Equal(CompletionCode.ErrorKeyAlreadyAdded, DAgent.AddKeyFromText(text, "inline"));

            // The key of the file went in with its certificate (file-cert.pub beside it), whose fingerprint DAgent takes
            // over the whole certificate where ssh-add takes it over the key alone.
            var keys = DAgent.GetKeyList();
            Assert.Equal(3, keys.Length);
            Assert.Contains("file (ED25519-CERT)", SshAdd("-l"));
            Assert.Equal(3, Listed().Length);
            Assert.Subset(Listed().ToHashSet(), Fingerprints());
            Assert.Equal(file, keys.Single(k => k.Comment == "file").Path);
            Assert.Equal("inline", keys.Single(k => k.Comment == "text").Info);

            DAgent.RemoveKey(keys.Single(k => k.Comment == "text"));
            Assert.Equal(2, Listed().Length);
            // The example's remove of a fingerprint that no key has: an error and exit 1.
            Assert.Equal(1, PlayerTests.Example("agent", "remove", "00:11").Item1);
            Assert.Single(Fingerprints());
            Assert.Subset(Listed().ToHashSet(), Fingerprints());

            // Stopping keeps the keys that were in the agent before, and removes those that DAgent added.
            DAgent.Stop();
            Assert.False(DAgent.IsRunning);
            Assert.Contains("external", SshAdd("-l"));
            Assert.Single(Listed());

            DAgent.Start();
            DAgent.RemoveAllKeys();
            Assert.Contains("no identities", SshAdd("-l"));
            Assert.Empty(DAgent.GetKeyList());
        }
        finally
        {
            DAgent.NeedKeyPassword -= ask;
            DAgent.Release();
        }
    }
}
