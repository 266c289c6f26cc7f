namespace Daldevel.Protocols;

public enum ProxyType
{
    PROXY_TYPE_NONE = 0,
    PROXY_TYPE_SOCKS4,
    PROXY_TYPE_SOCKS4A,
    PROXY_TYPE_SOCKS5,
    PROXY_TYPE_HTTP,
    PROXY_TYPE_TELNET,
    PROXY_TYPE_SSH,
    PROXY_TYPE_LOCAL,
    PROXY_NONE = PROXY_TYPE_NONE
}

// Where the target host name is resolved: by the proxy, or here (the proxy then gets an address).
public enum ProxyResolveHint
{
    PROXY_RESOLVE_REMOTE = 0,
    PROXY_RESOLVE_LOCAL = 1
}

public enum NetworkFamilyHint
{
    IPV_ANY = 0,
    FORCE_IPV4,
    FORCE_IPV6,
    PREFER_IPV4,
    PREFER_IPV6
}
