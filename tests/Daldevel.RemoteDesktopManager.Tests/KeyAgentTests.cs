using Xunit;
using System.Diagnostics;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class KeyAgentTests
{
    internal static string Run(string program, params string[] args)
    {
        var info = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (string arg in args)
            info.ArgumentList.Add(arg);
        using var process = Process.Start(info)!;
        string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    // OpenSSH's agent on a socket of its own, SSH_AUTH_SOCK pointing at it while it runs.
    internal sealed class SshAgent : IDisposable
    {
        private readonly Process process;

        public SshAgent(string folder)
        {
            Socket = Path.Combine(folder, "agent.sock");
            process = Process.Start(new ProcessStartInfo("ssh-agent") { ArgumentList = { "-D", "-a", Socket }, RedirectStandardOutput = true })!;
            for (int i = 0; i < 100 && !File.Exists(Socket); i++)
                Thread.Sleep(50);
            Environment.SetEnvironmentVariable("SSH_AUTH_SOCK", Socket);
        }

        public string Socket { get; }

        // What the agent holds, as ssh-add lists it.
        public string List() => Run("ssh-add", "-l");

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SSH_AUTH_SOCK", null);
            process.Kill();
            process.WaitForExit();
            process.Dispose();
        }
    }

    [Fact]
    public void TheAgentLoadsKeysFromEntriesAndFilesAndReloadsThemOnADataSourceChange()
    {
        using var settings = new Settings();
        using var agent = new SshAgent(settings.Folder);
        string fileKey = Path.Combine(settings.Folder, "filekey");
        string entryKey = Path.Combine(settings.Folder, "entrykey");
        Run("ssh-keygen", "-q", "-t", "ed25519", "-N", "file secret", "-C", "from-file", "-f", fileKey);
        Run("ssh-keygen", "-q", "-t", "ecdsa", "-N", "", "-C", "from-entry", "-f", entryKey);

        var dataSource = new SQLiteConnectionDataSource { Name = "Keys", Database = Path.Combine(settings.Folder, "keys.db") };
        OptionManager.OptionSensitive.AddDataSource(dataSource);
        ConnectionManager.SetDataSource(dataSource);
        Assert.True(DataSourceManager.UpgradeDatabase(EngineCurrencyManager.CurrentEngine));
        var entry = new Connection { Name = "deploy key", ConnectionType = ConnectionType.Credential };
        entry.Credentials.CredentialType = CredentialResolverConnectionType.PrivateKey;
        entry.Credentials.PrivateKeyAutomaticallyLoadToKeyAgent = true;
        entry.Credentials.PrivateKey = new DataPrivateKey { PrivateKeyType = PrivateKeyType.OpenSSH, PrivateKeyData = File.ReadAllText(entryKey) };
        ConnectionManager.SaveConnection(EngineCurrencyManager.CurrentEngine, entry);

        var stdin = Console.In;
        // No password is typed when the agent asks for one, until the restart below.
        Console.SetIn(new StringReader(""));
        try
        {
            // The start loads the entries that ask for it; a key file is added with its password and remembered.
            KeyAgentManager.StartAgent(EngineCurrencyManager.CurrentEngine);
            Assert.True(KeyAgentManager.IsRunning);
            Assert.Contains("from-entry", agent.List());
            Assert.False(KeyAgentManager.AddKeyFromFile(fileKey, true, "wrong", true));
            Assert.DoesNotContain("from-file", agent.List());
            Assert.True(KeyAgentManager.AddKeyFromFile(fileKey, true, "file secret", false));
            Assert.Equal(new[] { "from-entry", "from-file" }, KeyAgentManager.GetAllKeys().Select(k => k.Comment).Order());
            Assert.Contains(fileKey, OptionManager.OptionExtension.KeyAgentLoadedPrivateKeyFiles);

            // A data source change restarts the agent: the keys come back, the file's password asked for again.
            OptionManager.Options.ReloadAgentOnDataSourceVaultChange = true;
            Console.SetIn(new StringReader("file secret\n"));
            ConnectionManager.SetDataSource(dataSource);
            Assert.True(KeyAgentManager.IsRunning);
            string listed = agent.List();
            Assert.Contains("from-entry", listed);
            Assert.Contains("from-file", listed);

            KeyAgentManager.RemoveKey(KeyAgentManager.GetAllKeys().Single(k => k.Comment == "from-file"));
            Assert.DoesNotContain("from-file", agent.List());
            Assert.DoesNotContain(fileKey, OptionManager.OptionExtension.KeyAgentLoadedPrivateKeyFiles);
        }
        finally
        {
            Console.SetIn(stdin);
            KeyAgentManager.StopAgent();
        }
        Assert.False(KeyAgentManager.IsRunning);
        Assert.Contains("no identities", agent.List());
    }

    [Fact]
    public void TheStartStartsTheAgentWithTheRememberedKeyFiles()
    {
        using var settings = new Settings();
        using var agent = new SshAgent(settings.Folder);
        string key = Path.Combine(settings.Folder, "remembered");
        Run("ssh-keygen", "-q", "-t", "rsa", "-b", "2048", "-N", "", "-C", "remembered-key", "-f", key);
        // The trial begins before the options exist, as on a first start.
        Assert.Equal(RegistrationManager.TrialDays, RegistrationManager.TrialRemainingDays);
        OptionManager.Options.StartKeyAgentOnApplicationStart = true;
        OptionManager.SaveOptions(false);
        OptionManager.OptionExtension.KeyAgentLoadedPrivateKeyFiles.Add(key);
        OptionManager.SaveOptionExtension();

        Assert.Equal(0, LockTests.Start(settings.Folder, "", () => agent.List().Contains("remembered-key")));
        Assert.Contains("Key agent started: 1 keys", settings.Log);
    }
}
