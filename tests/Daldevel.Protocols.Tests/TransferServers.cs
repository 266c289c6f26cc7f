using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Daldevel.Protocols.Tests;

// A server process of a test, started in a temporary folder and stopped (killed) after.
public abstract class TestServer : IDisposable
{
    public readonly string Folder = Directory.CreateTempSubdirectory("dldtransfer").FullName;
    public readonly string Password = "pw" + Guid.NewGuid().ToString("N")[..12];
    private readonly List<Process> processes = new();

    // The servers run as other users, who need to reach the folders below.
    protected TestServer() => File.SetUnixFileMode(Folder, (UnixFileMode)0b111_101_101);

    protected void Start(string file, string arguments, int tcpPort) => ProxyServers.Start(processes, file, arguments, tcpPort);

    public string Write(string relativePath, string text)
    {
        var path = Path.Combine(Root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        ProxyServers.Run("/bin/chown", $"-R {Owner} {Root}");
        return path;
    }

    // The served folder and who owns its files.
    public abstract string Root { get; }

    protected abstract string Owner { get; }

    public virtual void Dispose()
    {
        foreach (var process in processes)
        {
            process.Kill(true);
            process.WaitForExit(TimeSpan.FromSeconds(10)); // bounded, as the sshd fixture's
        }

        Directory.Delete(Folder, true);
    }
}

// vsftpd for a local user made for the tests: one instance for plain FTP and explicit TLS (AUTH TLS), one for
// implicit TLS; a self-signed certificate for 127.0.0.1.
public sealed class FtpServer : TestServer
{
    public const string User = "dldftp";
    public int Port { get; }
    public int ImplicitPort { get; }
    public string KnownHosts => Path.Combine(Folder, "known_certificates");
    public override string Root => Path.Combine(Folder, "home");
    protected override string Owner => User;

    public FtpServer()
    {
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(Path.Combine(Folder, "empty"));
        // Other tests change users at the same time: useradd and chpasswd fail while /etc/passwd or /etc/shadow is locked.
        for (var i = 0; i < 50 && ProxyServers.Run("/usr/bin/id", User) != 0 && ProxyServers.Run("/usr/sbin/useradd", $"-M -d {Root} -s /bin/sh {User}") != 0; i++)
        {
            Thread.Sleep(200);
        }

        ProxyServers.Run("/usr/sbin/usermod", $"-d {Root} {User}");

        for (var i = 0; i < 50 && ProxyServers.Run("/bin/sh", $"-c \"echo '{User}:{Password}' | /usr/sbin/chpasswd\"") != 0; i++)
        {
            Thread.Sleep(200);
        }

        ProxyServers.Run("/bin/chown", $"{User} {Root}");
        ProxyServers.Run("/usr/bin/openssl", $"req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 -keyout {Folder}/key.pem -out {Folder}/cert.pem");

        Port = ProxyServers.FreePort();
        ImplicitPort = ProxyServers.FreePort();
        foreach (var (name, port, implicitTls) in new[] { ("explicit", Port, "NO"), ("implicit", ImplicitPort, "YES") })
        {
            File.WriteAllText(Path.Combine(Folder, name + ".conf"), $"""
                listen=YES
                listen_address=127.0.0.1
                listen_port={port}
                background=NO
                anonymous_enable=NO
                local_enable=YES
                write_enable=YES
                local_umask=022
                seccomp_sandbox=NO
                isolate=NO
                isolate_network=NO
                secure_chroot_dir={Folder}/empty
                xferlog_enable=YES
                log_ftp_protocol=YES
                vsftpd_log_file={Folder}/{name}.log
                ssl_enable=YES
                implicit_ssl={implicitTls}
                force_local_logins_ssl=NO
                force_local_data_ssl=NO
                require_ssl_reuse=NO
                rsa_cert_file={Folder}/cert.pem
                rsa_private_key_file={Folder}/key.pem
                """);
            Start("/usr/sbin/vsftpd", $"{Folder}/{name}.conf", port);
        }
    }

    public FtpClient NewClient(bool tls = false, bool implicitTls = false)
    {
        PumpContext.Init();
        DaldevelProtocols.SslCertificateKnownHostsPath = KnownHosts;
        return new FtpClient
        {
            Host = "127.0.0.1", Port = implicitTls ? ImplicitPort : Port, User = User, Password = new SecretString(Password),
            UseSsl = tls || implicitTls, ImplicitSsl = implicitTls
        };
    }

    public override void Dispose()
    {
        base.Dispose();
        ProxyServers.Run("/usr/sbin/userdel", User);
    }
}

// tftpd-hpa serving a folder in which it may create files.
public sealed class TftpServer : TestServer
{
    public int Port { get; }
    public override string Root => Path.Combine(Folder, "root");
    protected override string Owner => "nobody";

    public TftpServer()
    {
        Directory.CreateDirectory(Root);
        ProxyServers.Run("/bin/chown", $"nobody {Root}");
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            Port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        }

        Start("/usr/sbin/in.tftpd", $"-L -c -p -u nobody -s {Root} -a 127.0.0.1:{Port}", 0);
        Thread.Sleep(300);
    }

    public TftpClient NewClient()
    {
        PumpContext.Init();
        return new TftpClient { Host = "127.0.0.1", Port = Port, Timeout = 3 };
    }
}

// apache2 with mod_dav, mod_dav_fs and Basic authentication (htpasswd), its configuration in the temporary folder.
public sealed class WebDavServer : TestServer
{
    public const string User = "dlddav";
    public int Port { get; }
    public override string Root => Path.Combine(Folder, "dav");
    protected override string Owner => "www-data";

    public WebDavServer()
    {
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(Path.Combine(Folder, "lock"));
        ProxyServers.Run("/bin/chown", $"www-data {Root} {Folder}/lock");
        ProxyServers.Run("/usr/bin/htpasswd", $"-bc {Folder}/htpasswd {User} {Password}");
        Port = ProxyServers.FreePort();
        var modules = string.Join("\n", new[] { "mpm_event", "authn_core", "authn_file", "authz_core", "authz_user", "auth_basic", "dav", "dav_fs" }
            .Select(m => $"LoadModule {m}_module /usr/lib/apache2/modules/mod_{m}.so"));
        File.WriteAllText(Path.Combine(Folder, "apache2.conf"), $"""
            {modules}
            ServerName 127.0.0.1
            Listen 127.0.0.1:{Port}
            User www-data
            Group www-data
            PidFile {Folder}/apache2.pid
            DefaultRuntimeDir {Folder}
            ErrorLog {Folder}/error.log
            DAVLockDB {Folder}/lock/DAVLock
            DocumentRoot {Root}
            <Directory {Root}>
              Dav On
              AuthType Basic
              AuthName dav
              AuthUserFile {Folder}/htpasswd
              Require valid-user
            </Directory>
            """);
        Start("/usr/sbin/apache2", $"-f {Folder}/apache2.conf -DFOREGROUND", Port);
    }

    public WebDavClient NewClient(string? password = null)
    {
        PumpContext.Init();
        return new WebDavClient { Host = "127.0.0.1", Port = Port, User = User, Password = new SecretString(password ?? Password) };
    }
}
