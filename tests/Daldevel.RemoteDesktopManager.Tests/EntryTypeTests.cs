using Xunit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Tests;

public class EntryTypeTests
{
    private static readonly ConnectionEngine engine = new ConnectionEngine(null);

    [Fact]
    public void TheRegistryAnswersForEachType()
    {
        using var settings = new Settings();
        Assert.Equal(98, ConnectionTypeManager.Descriptors.Length);
        Assert.Equal(97, ConnectionTypeManager.Connectors.Length);

        var rdp = new Connection { ConnectionType = ConnectionType.RDP, Name = "Desk" };
        Assert.Equal("RDP (Microsoft Remote Desktop)", ConnectionTypeManager.GetTypeName(engine, rdp));
        Assert.Equal("RDP", ConnectionTypeManager.GetTypeID(rdp));
        Assert.Equal(3389, ConnectionTypeManager.GetDefaultPort(engine, rdp));
        Assert.Equal(22, ConnectionTypeManager.GetDefaultPort(engine, new Connection { ConnectionType = ConnectionType.SSH }));
        Assert.True(ConnectionTypeManager.SupportEmbedded(engine, rdp));
        Assert.True(ConnectionTypeManager.SupportLogOff(engine, ConnectionType.RDP, null));
        Assert.False(ConnectionTypeManager.SupportLogOff(engine, ConnectionType.WebBrowser, null));
        Assert.True(ConnectionTypeManager.SupportConnectionString(engine, new Connection { ConnectionType = ConnectionType.SQLServer }));
        Assert.True(ConnectionTypeManager.IsSupported(engine, rdp));
        Assert.True(ConnectionTypeManager.AreSessionAvailable(engine));
        Assert.Equal(ConnectionRootType.Credentials, ConnectionTypeManager.GetConnectionRootType(new Connection { ConnectionType = ConnectionType.Credential }));
        Assert.IsType<GroupConnectionTypeDescriptor>(ConnectionTypeManager.GetDescriptor(engine, new Connection { ConnectionType = ConnectionType.Group }));
        Assert.Same(ConnectionTypeManager.GetConnectionTypeDescriptorModel(ConnectionType.RDP, null),
            ConnectionTypeManager.GetConnectionConnectorDescriptorModel(ConnectionType.RDP, null).Descriptor);

        OptionManager.Options.DefaultSessionAction = DefaultEntryAction.OutsideAsTab;
        Assert.Equal(OpenConnectionMode.ExternalTab, ConnectionTypeManager.GetDefaultAction(rdp));
    }

    [Fact]
    public void SubTypesAndAliasesPickTheirDescriptor()
    {
        Assert.Equal("PuTTY", engine.Descriptor.FindConnectionTypeDescriptor(ConnectionType.SSH, "putty").Name);
        Assert.Equal("SSH Shell", engine.Descriptor.FindConnectionTypeDescriptor(ConnectionType.SSH, null).Name);
        Assert.Null(engine.Descriptor.FindConnectionTypeDescriptor(ConnectionType.SSH, "Unknown"));
        Assert.Equal(ConnectionType.Group, ConnectionType.SessionGroup);
        Assert.Equal(GroupConnectionType.Database, GroupConnectionType.DataBase);
        Assert.Equal(ConnectionType.Pam, ConnectionType.PAM);

        // No descriptor: nothing is supported but ping, which is tried on any host.
        Assert.False(ConnectionTypeManager.SupportEmbedded(engine, ConnectionType.SSH, "Unknown", 0));
        Assert.True(ConnectionTypeManager.SupportPing(engine, ConnectionType.SSH, "Unknown", null));
        Assert.Equal(0, ConnectionTypeManager.GetDefaultPort(engine, new Connection { ConnectionType = ConnectionType.SSH, ConnectionSubType = "Unknown" }));
    }

    [Fact]
    public void AnEntryKeepsItsHostPortAndCredentialsPerType()
    {
        var rdp = new Connection { ConnectionType = ConnectionType.RDP };
        ConnectionTypeManager.SetHostWithPort(engine, rdp, "server1:3390");
        ConnectionTypeManager.SetHostUserName(engine, rdp, "admin");
        ConnectionTypeManager.SetHostDomain(engine, rdp, "corp");
        Assert.True(ConnectionTypeManager.SetHostPassword(engine, rdp, "secret"));
        Assert.Equal("server1", ConnectionTypeManager.GetHost(engine, rdp));
        Assert.Equal(3390, ConnectionTypeManager.GetHostPort(engine, rdp));
        Assert.Equal("server1:3390", ConnectionTypeManager.GetHostWithPort(engine, rdp));
        Assert.Equal("rdp://server1:3390", ConnectionTypeManager.GetHostUrl(engine, rdp));
        Assert.Equal("admin", ConnectionTypeManager.GetHostUserName(engine, rdp));
        Assert.Equal("corp", ConnectionTypeManager.GetHostDomain(engine, rdp));
        Assert.Equal("secret", ConnectionTypeManager.GetHostPassword(engine, rdp));
        CredentialInfo info = ConnectionTypeManager.GetHostCredentialInfo(engine, rdp, null, new CredentialResolveParameters(rdp));
        Assert.Equal(("admin", "corp", "secret"), (info.UserName, info.Domain, info.Password));

        var web = new Connection { ConnectionType = ConnectionType.WebBrowser, Url = "https://intranet.example.org/login?next=1" };
        ConnectionTypeManager.SetHostPort(engine, web, 8443);
        Assert.Equal("intranet.example.org", ConnectionTypeManager.GetHost(engine, web));
        Assert.Equal("https://intranet.example.org:8443", ConnectionTypeManager.GetHostUrlMain(engine, web));
        Assert.Equal("https://intranet.example.org:8443/login?next=1", ConnectionTypeManager.GetUrl(engine, web));

        var ssh = new Connection { ConnectionType = ConnectionType.SSH };
        ConnectionTypeManager.SetPrivateKey(engine, ssh, new DataPrivateKey { PrivateKeyType = PrivateKeyType.OpenSSH, PrivateKeyFileName = "/keys/id_ed25519" });
        Assert.Equal("/keys/id_ed25519", ConnectionTypeManager.GetPrivateKey(engine, ssh).PrivateKeyFileName);
        Assert.Null(ConnectionTypeManager.GetPrivateKey(engine, rdp));

        var folder = new Connection { ConnectionType = ConnectionType.Group, Group = "Servers" };
        ConnectionTypeManager.SetHostWithPort(engine, folder, "gw:2222");
        ConnectionTypeManager.SetHostUserName(engine, folder, "ops");
        Assert.Equal("gw", ConnectionTypeManager.GetHost(engine, folder));
        Assert.Equal("ops", ConnectionTypeManager.GetHostUserName(engine, folder));

        var login = new Connection { ConnectionType = ConnectionType.DataEntry, DataEntry = new DataEntryConnection { Host = "mail.example.org", UserName = "me" } };
        login.DataEntry.ConnectionTypeInfos = new[] { new DataEntryConnectionTypeInfo { DataEntryConnectionType = DataEntryConnectionType.Email } };
        Assert.Equal("mail.example.org:993", ConnectionTypeManager.GetHostFull(engine, login));
        Assert.Equal("me", ConnectionTypeManager.GetHostUserName(engine, login));
    }

    [Fact]
    public void HostsWithoutOrWithOddPortsAndTypesWithoutCredentials()
    {
        var vnc = new Connection { ConnectionType = ConnectionType.VNC, Url = "[fe80::1]:5901" };
        Assert.Equal("fe80::1", ConnectionTypeManager.GetHost(engine, vnc));
        Assert.Equal(5901, ConnectionTypeManager.GetHostPort(engine, vnc));
        Assert.Equal("[fe80::1]:5901", ConnectionTypeManager.GetHostWithPort(engine, vnc));

        vnc.Url = "fe80::2";
        Assert.Equal("fe80::2", ConnectionTypeManager.GetHost(engine, vnc));
        Assert.Equal(5900, ConnectionTypeManager.GetHostPort(engine, vnc));
        Assert.Equal("fe80::2", ConnectionTypeManager.GetHostWithPort(engine, vnc));

        // A data report keeps no credentials: a password is refused, not stored.
        var report = new Connection { ConnectionType = ConnectionType.DataReport };
        Assert.False(ConnectionTypeManager.SetHostPassword(engine, report, "secret"));
        Assert.Equal("", ConnectionTypeManager.GetHostPassword(engine, report));
    }
}
