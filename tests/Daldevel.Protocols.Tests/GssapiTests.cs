using System.Diagnostics;
using System.Net;
using Xunit;
using static Daldevel.Protocols.Tests.SmartcardTests;

namespace Daldevel.Protocols.Tests;

// Kerberos log-ins (gssapi-with-mic through MIT's libgssapi_krb5): a KDC of Debian's krb5-kdc on 127.0.0.1 with its
// realm in a temporary folder, a host key for sshd in a keytab, and the user's ticket from kinit.
[Collection("ssh")]
public sealed class GssapiTests(SshServer server, GssapiTests.Kdc kdc) : IClassFixture<GssapiTests.Kdc>
{
    public const string Realm = "DLD.TEST";

    public sealed class Kdc : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("dldkrb").FullName;
        public readonly string UserPassword = "pw" + Guid.NewGuid().ToString("N")[..12];
        private readonly Process kdc;

        public Kdc()
        {
            // sshd reads the configuration as the user when it stores a delegated ticket.
            File.SetUnixFileMode(Folder, (UnixFileMode)0x1ed);
            var port = ProxyServers.FreePort();
            // The name that the client asks a ticket for: the host name of 127.0.0.1.
            var host = Dns.GetHostEntry("127.0.0.1").HostName;
            File.WriteAllText(Path.Combine(Folder, "krb5.conf"), $$"""
                [libdefaults]
                    default_realm = {{Realm}}
                    dns_lookup_realm = false
                    dns_lookup_kdc = false
                    rdns = false
                    dns_canonicalize_hostname = false
                    forwardable = true
                [realms]
                    {{Realm}} = {
                        kdc = 127.0.0.1:{{port}}
                    }
                [domain_realm]
                    {{host}} = {{Realm}}
                """);
            File.WriteAllText(Path.Combine(Folder, "kdc.conf"), $$"""
                [kdcdefaults]
                    kdc_ports = {{port}}
                    kdc_tcp_ports = {{port}}
                [realms]
                    {{Realm}} = {
                        database_name = {{Folder}}/principal
                        key_stash_file = {{Folder}}/stash
                    }
                [logging]
                    kdc = FILE:{{Folder}}/kdc.log
                """);
            SetNativeEnvironment("KRB5_CONFIG", Path.Combine(Folder, "krb5.conf"));
            SetNativeEnvironment("KRB5_KDC_PROFILE", Path.Combine(Folder, "kdc.conf"));
            SetNativeEnvironment("KRB5_KTNAME", $"FILE:{Folder}/krb5.keytab");
            Output("/usr/sbin/kdb5_util", "create", "-s", "-r", Realm, "-P", "master" + UserPassword);
            Output("/usr/sbin/kadmin.local", "-r", Realm, "-q", $"addprinc -pw {UserPassword} {SshServer.User}");
            Output("/usr/sbin/kadmin.local", "-r", Realm, "-q", $"addprinc -randkey host/{host}");
            Output("/usr/sbin/kadmin.local", "-r", Realm, "-q", $"ktadd -k {Folder}/krb5.keytab host/{host}");
            kdc = Process.Start(new ProcessStartInfo("/usr/sbin/krb5kdc", ["-n"]) { RedirectStandardOutput = true, RedirectStandardError = true })!;
            Assert.True(ProxyServers.Listens(port), "krb5kdc does not listen");
            Kinit();
        }

        // The user's forwardable ticket, in the cache that the client reads.
        public void Kinit()
        {
            SetNativeEnvironment("KRB5CCNAME", $"FILE:{Folder}/ccache");
            using var kinit = Process.Start(new ProcessStartInfo("kinit", ["-f", SshServer.User]) { RedirectStandardInput = true, RedirectStandardOutput = true })!;
            kinit.StandardInput.WriteLine(UserPassword);
            kinit.StandardInput.Close();
            kinit.WaitForExit();
            Assert.Equal(0, kinit.ExitCode);
        }

        public void Dispose()
        {
            kdc.Kill();
            kdc.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }

    private async Task<SftpClient> ConnectAsync(bool delegation)
    {
        server.Start("PasswordAuthentication no", "KbdInteractiveAuthentication no", "PubkeyAuthentication no",
            "GSSAPIAuthentication yes", "GSSAPIStrictAcceptorCheck no");
        var client = server.NewClient();
        client.GssapiAuthentication = true;
        client.GssapiDelegation = delegation;
        try
        {
            await client.ConnectAsync().WaitAsync(TimeSpan.FromSeconds(60));
            return client;
        }
        catch
        {
            client.Dispose();
            throw;
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task TicketLogsIn(bool delegation)
    {
        using var client = await ConnectAsync(delegation);
        Assert.Contains(server.Log, l => l.Contains("Accepted gssapi-with-mic for " + SshServer.User));

        // A delegated ticket is in the session's cache.
        var klist = await client.ExecuteAsync("klist 2>&1", new CancellationTokenSource(TimeSpan.FromSeconds(60)));
        Assert.Equal(delegation, klist.Reply!.Contains($"{SshServer.User}@{Realm}"));
    }

    [Fact]
    public async Task NoTicketFails()
    {
        SetNativeEnvironment("KRB5CCNAME", $"FILE:{kdc.Folder}/none");
        try
        {
            var error = await Assert.ThrowsAsync<FailException>(() => ConnectAsync(false));
            Assert.Equal(CompletionCode.FAIL, (CompletionCode)error.HResult);
        }
        finally
        {
            kdc.Kinit();
        }
    }
}
