using System.Diagnostics;
using Xunit;
using static Daldevel.Protocols.Tests.ProxyServers;

namespace Daldevel.Protocols.Tests;

// Debian's sshd on 127.0.0.1, with its host keys, configuration, authorized keys and the client's known_hosts in a
// temporary folder, and a user made for the tests (password, sudo, home in the folder).
public sealed class SshServer : IDisposable
{
    public static readonly string User = $"dldssh{Environment.ProcessId}";
    public readonly string Password = "pw" + Guid.NewGuid().ToString("N")[..12];
    public readonly string Folder = Directory.CreateTempSubdirectory("dldssh").FullName;
    public string Home => Path.Combine(Folder, "home");
    public string KnownHosts => Path.Combine(Folder, "known_hosts");
    public string AuthorizedKeys => Path.Combine(Folder, "authorized_keys");
    public int Port { get; private set; }

    private Process? sshd;
    private string? current;

    public SshServer()
    {
        PumpContext.Init();
        File.SetUnixFileMode(Folder, (UnixFileMode)0x1ed);
        Directory.CreateDirectory("/run/sshd");
        if (Run("/usr/bin/id", User) != 0)
        {
            Run("/usr/sbin/useradd", $"-M -d {Home} -s /bin/sh {User}");
        }
        else
        {
            Run("/usr/sbin/usermod", $"-d {Home} {User}");
        }

        Run("/bin/sh", $"-c \"echo '{User}:{Password}' | /usr/sbin/chpasswd\"");
        File.WriteAllText($"/etc/sudoers.d/{User}", $"{User} ALL=(ALL) ALL\n");
        Directory.CreateDirectory(Home);
        Run("/bin/chown", $"{User} {Home}");
        foreach (var type in new[] { "ed25519", "ecdsa", "rsa" })
        {
            Run("/usr/bin/ssh-keygen", $"-q -t {type} -N \"\" -f {Folder}/host_{type}");
        }

        Run("/usr/bin/ssh-keygen", $"-q -t ed25519 -N \"\" -C ca -f {Folder}/ca");
        File.WriteAllText(AuthorizedKeys, "");
        Start();
        DaldevelProtocols.SshKnownHostsPath = KnownHosts;
    }

    // Restarts sshd with these lines at the top of its configuration (the first value of a keyword wins).
    public void Start(params string[] lines)
    {
        var config = string.Join("\n", lines);
        if (sshd != null && config == current)
        {
            return;
        }

        current = config;
        Stop();
        Port = FreePort();
        File.WriteAllText(Path.Combine(Folder, "sshd_config"), string.Join("\n", lines) + $"""

            Port {Port}
            ListenAddress 127.0.0.1
            HostKey {Folder}/host_ed25519
            HostKey {Folder}/host_ecdsa
            HostKey {Folder}/host_rsa
            PidFile {Folder}/sshd.pid
            AuthorizedKeysFile {AuthorizedKeys}
            TrustedUserCAKeys {Folder}/ca.pub
            StrictModes no
            UsePAM yes
            PasswordAuthentication yes
            KbdInteractiveAuthentication yes
            AllowTcpForwarding yes
            Subsystem sftp internal-sftp

            """);
        sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", $"-D -e -f {Folder}/sshd_config")
            { RedirectStandardOutput = true, RedirectStandardError = true })!;
        sshd.OutputDataReceived += (_, _) => { };
        sshd.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (Log) Log.Add(e.Data); };
        sshd.BeginOutputReadLine();
        sshd.BeginErrorReadLine();
        if (!Listens(Port))
        {
            throw new InvalidOperationException("sshd does not listen: " + string.Join("\n", Log));
        }
    }

    public readonly List<string> Log = new();

    // A new key pair for the user, its public half authorized; returns the private key's path.
    public string NewKey(string type, string password = "", string format = "RFC4716")
    {
        var path = Path.Combine(Folder, $"id_{type}_{Guid.NewGuid():N}");
        Run("/usr/bin/ssh-keygen", $"-q -t {type} -m {format} -N \"{password}\" -C test -f {path}");
        File.AppendAllText(AuthorizedKeys, File.ReadAllText(path + ".pub"));
        return path;
    }

    public SftpClient NewClient()
    {
        File.Delete(KnownHosts);
        var client = new SftpClient { Host = "127.0.0.1", Port = Port, User = User, Timeout = 20 };
        client.SshServerAuthentication += (_, _, _) => SshServerAuthenticationResponse.SSH_SERVER_AUTHENTICATION_REMEMBER;
        return client;
    }

    // Ends sshd and its sessions.
    public void Stop()
    {
        if (sshd != null)
        {
            sshd.Kill(true);
            // Bounded: once in a full run the wait never returned although sshd was gone.
            sshd.WaitForExit(TimeSpan.FromSeconds(10));
            sshd = null;
        }
    }

    public void Dispose()
    {
        Stop();
        Run("/usr/sbin/userdel", User);
        File.Delete($"/etc/sudoers.d/{User}");
        Directory.Delete(Folder, true);
    }
}

[CollectionDefinition("ssh")]
public sealed class SshCollection : ICollectionFixture<SshServer>, ICollectionFixture<ProxyServers>;
