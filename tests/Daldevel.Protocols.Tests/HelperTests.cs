using Daldevel.Protocols;
using Daldevel.Protocols.Core;
using Xunit;

namespace Daldevel.Protocols.Tests;

public class HelperTests
{
    [Fact]
    public void Error_texts_escape_sequences_initialize_and_version()
    {
        DaldevelProtocols.Initialize(true);

        Assert.Equal("Operation timed out.", DaldevelProtocolsHelper.StringFromError(CompletionCode.FAIL_TIMEOUT));
        Assert.Equal("Operation failed", DaldevelProtocolsHelper.StringFromError(987654));
        Assert.Equal("ls -l\r\n\u001b[0m\tA\u0041é😀\"?",
            DaldevelProtocolsHelper.SequenceFromString(@"ls -l\r\n\e[0m\t\x41\101\u00e9\U0001F600\""\?"));
        Assert.Matches(@"^Daldevel\.ProtocolsSharp: [\d.]+ OS: Linux$", DaldevelProtocols.Version);
    }

    [Fact]
    public void Malformed_escapes_stay_as_written()
    {
        Assert.Equal(@"a\xZZ\8\q\", DaldevelProtocolsHelper.SequenceFromString(@"a\xZZ\8\q\"));
        Assert.Equal(@"\x4", DaldevelProtocolsHelper.SequenceFromString(@"\x4"));
        Assert.Equal(string.Empty, DaldevelProtocolsHelper.SequenceFromString(null));
    }

    [Fact]
    public void Listing_lines_that_cannot_be_read_are_skipped()
    {
        var listing = "-rw-r--r--    1 owner    group           12 Xyz  1 12:00 bad-month.txt\r\n" +
                      "12-17-24  01:52PM <DIR>\r\n" +
                      "-rw-r--r-- no date on this line\r\n" +
                      "-rw-r--r--    1 owner    group         6148 May  1  2009 .DS_Store\r\n";
        var items = new List<ListItem>();

        ListParser.GetListItems(System.Text.Encoding.UTF8.GetBytes(listing), items);

        var item = Assert.Single(items);
        Assert.Equal(".DS_Store", item.FileName);
        Assert.Equal(6148, item.Size);
        Assert.Equal(new DateTime(2009, 5, 1), item.Modify);
    }

    private static ProxyType ProxyTypeFor(string destination, string? exclude, bool excludeLocal, string? proxyHost = "proxy.example.org")
    {
        var upper = new Upper(_ => { });
        upper.SetValue(Upper.PROXY_TYPE, (long)ProxyType.PROXY_TYPE_SOCKS5);
        upper.SetString(Upper.PROXY_HOST, proxyHost);
        upper.SetString(CommonProperty.HOST_NAME, destination);
        upper.SetString(Upper.PROXY_EXCLUDE, exclude);
        upper.SetValue(Upper.PROXY_EXCLUDE_SIMPLE_HOSTNAMES, excludeLocal);
        return DaldevelProtocolsHelper.GetProxyType(upper);
    }

    [Fact]
    public void Proxy_type_follows_the_exclusion_list_for_the_destination()
    {
        const string exclude = "*.intra.example, .corp.example, 10.1.?.*";

        Assert.Equal(ProxyType.PROXY_TYPE_SOCKS5, ProxyTypeFor("www.example.org", exclude, true));
        Assert.Equal(ProxyType.PROXY_TYPE_NONE, ProxyTypeFor("db.intra.example", exclude, false));
        Assert.Equal(ProxyType.PROXY_TYPE_NONE, ProxyTypeFor("git.corp.example", exclude, false));
        Assert.Equal(ProxyType.PROXY_TYPE_NONE, ProxyTypeFor("10.1.2.3", exclude, false));
        Assert.Equal(ProxyType.PROXY_TYPE_SOCKS5, ProxyTypeFor("10.1.23.4", exclude, false));
        Assert.Equal(ProxyType.PROXY_TYPE_NONE, ProxyTypeFor("127.0.0.1", null, true));
        Assert.Equal(ProxyType.PROXY_TYPE_SOCKS5, ProxyTypeFor("127.0.0.1", null, false));
        Assert.Equal(ProxyType.PROXY_TYPE_SOCKS5, ProxyTypeFor("www.example.org", null, true, "127.0.0.1"));
        Assert.Equal(ProxyType.PROXY_TYPE_NONE, ProxyTypeFor("www.example.org", null, false, null));
    }

    [Fact]
    public void Proxy_command_line_takes_host_port_and_user()
    {
        var upper = new Upper(_ => { });
        upper.SetString(Upper.CONFIG_PROXY_COMMAND_LINE, "ssh -W %h:%p %u@jump -o X=100%% %");
        upper.SetString(CommonProperty.HOST_NAME, "db.example");
        upper.SetValue(CommonProperty.PORT, 5432L);
        upper.SetString(CommonProperty.USER, "bob");

        Assert.Equal("ssh -W db.example:5432 bob@jump -o X=100% %", upper.NeedCommand(Upper.CONFIG_PROXY_COMMAND_LINE));
    }
}
