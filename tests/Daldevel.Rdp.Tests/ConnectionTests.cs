using System.Security.Cryptography.X509Certificates;
using Daldevel.Rdp.Native;
using Xunit;

namespace Daldevel.Rdp.Tests;

[Collection(RdpCollection.Name)]
public class ConnectionTests
{
    private readonly RdpServers servers;

    public ConnectionTests(RdpServers servers)
    {
        this.servers = servers;
    }

    [Fact]
    public void ConnectsOverTlsAndNlaAndDisconnects()
    {
        using (var tls = servers.Client(servers.TlsPort))
        {
            tls.AcceptCertificate();
            tls.Rdp.SetValueForName("FreeRDP_ClientHostname", "daldevel-test");
            tls.Rdp.GfxThinClient = false;

            Assert.True(tls.Rdp.Connect(), NativeRdp.GetLastErrorString(tls.Rdp.GetLastError()));
            Assert.Equal(0u, tls.Rdp.GetLastError());
            Assert.Equal("daldevel-test", tls.Rdp.ClientHostname);
            Assert.True(tls.Pump(() => tls.Regions > 0));
            Assert.True(tls.Rdp.Disconnect());
        }

        using var nla = servers.Client(servers.NlaPort, nla: true);
        nla.AcceptCertificate();
        Assert.True(nla.Rdp.Connect(), NativeRdp.GetLastErrorString(nla.Rdp.GetLastError()));
        Assert.True(nla.Pump(() => nla.Regions > 0));
    }

    [Fact]
    public void FramesReachTheBufferAsTheDisplayShowsThem()
    {
        servers.X("xsetroot", "-solid #2a6f3c");
        int resizedWidth = 0, resizedHeight = 0;

        // asks for less than the display has: the server resizes the client to its own size
        using var session = servers.Client(servers.TlsPort, width: 800, height: 600);
        session.AcceptCertificate();
        session.Rdp.OnDesktopSizeChanged += (w, h) =>
        {
            resizedWidth = w;
            resizedHeight = h;
            return session.Buffer;
        };

        Assert.True(session.Rdp.Connect());
        Assert.True(session.Pump(() => session.Regions > 0 && session.Pixel(1000, 700) == 0xFF2A6F3C));
        Assert.Equal((1024, 768), (resizedWidth, resizedHeight));

        servers.X("xsetroot", "-solid #c04020");
        Assert.True(session.Pump(() => session.Pixel(10, 10) == 0xFFC04020));
    }

    [Fact]
    public void CertificateCallbacksSeeTheServerAndRefusingEndsTheConnection()
    {
        using (var session = servers.Client(servers.TlsPort))
        {
            string subject = null, host = null;
            int port = 0;
            session.Rdp.OnVerifyX509Certificate += (certificate, h, p, flags) =>
            {
                (subject, host, port) = (certificate.Subject, h, p);
                return true;
            };

            Assert.True(session.Rdp.Connect());
            Assert.StartsWith("CN=", subject);
            Assert.Equal("127.0.0.1", host);
            Assert.Equal(servers.TlsPort, port);
        }

        using (var session = servers.Client(servers.TlsPort))
        {
            string pem = null;
            session.Rdp.OnVerifyX509CertificateEx += (certificate, h, p, flags) =>
            {
                pem = certificate;
                return false;
            };

            Assert.False(session.Rdp.Connect());
            Assert.Contains("BEGIN CERTIFICATE", pem);
            Assert.Equal(NativeRdp.ErrorClass.Connect, ErrorInfo.FromErrorCode(session.Rdp.GetLastError()).Class);
        }
    }

    [Fact]
    public void MissingCredentialsAreAskedForAndRefusingEndsTheConnection()
    {
        using (var session = servers.Client(servers.NlaPort, password: string.Empty, nla: true))
        {
            var reasons = new List<NativeRdp.AuthReason>();
            session.AcceptCertificate();
            session.Rdp.OnAuthenticate += (ref string user, ref string password, ref string domain, ref CredentialParsingBehaviour parsing, NativeRdp.AuthReason reason) =>
            {
                reasons.Add(reason);
                password = RdpServers.Password;
                return true;
            };

            Assert.True(session.Rdp.Connect(), NativeRdp.GetLastErrorString(session.Rdp.GetLastError()));
            Assert.Equal(new[] { NativeRdp.AuthReason.AUTH_NLA }, reasons);
        }

        using (var session = servers.Client(servers.NlaPort, password: string.Empty, nla: true))
        {
            session.AcceptCertificate();
            session.Rdp.OnAuthenticate += (ref string user, ref string password, ref string domain, ref CredentialParsingBehaviour parsing, NativeRdp.AuthReason reason) => false;

            Assert.False(session.Rdp.Connect());
            Assert.Equal(NativeRdp.ConnectErrors.CONNECT_CANCELLED, (NativeRdp.ConnectErrors)ErrorInfo.FromErrorCode(session.Rdp.GetLastError()).Type);
        }
    }
}
