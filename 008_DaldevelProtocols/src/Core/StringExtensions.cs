using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Daldevel.Protocols.Core;

// Host name resolution, UTF-8 and path helpers on strings. Remote paths use '/', local paths also the platform's
// separator.
internal static class StringExtensions
{
    public static async Task<IPAddress?> GetIPAddressAsync(this string host, NetworkFamilyHint hint)
    {
        var addresses = await ResolveAsync(host);
        var v4 = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
        var v6 = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6);

        return hint switch
        {
            NetworkFamilyHint.FORCE_IPV4 => v4,
            NetworkFamilyHint.FORCE_IPV6 => v6,
            NetworkFamilyHint.PREFER_IPV4 => v4 ?? v6,
            NetworkFamilyHint.PREFER_IPV6 => v6 ?? v4,
            _ => addresses.FirstOrDefault()
        };
    }

    public static async Task<(IPAddress? v4, IPAddress? v6)> GetIPAddressPairAsync(this string host)
    {
        var addresses = await ResolveAsync(host);

        return (addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork),
            addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetworkV6));
    }

    private static async Task<IPAddress[]> ResolveAsync(string host)
    {
        if (IPAddress.TryParse(host, out var address))
        {
            return [address];
        }

        try
        {
            return await Dns.GetHostAddressesAsync(host);
        }
        catch (SocketException)
        {
            return [];
        }
    }

    public static byte[] GetUtf8(this string text) => Encoding.UTF8.GetBytes(text);

    public static int Utf8Size(this string text) => Encoding.UTF8.GetByteCount(text);

    // Drop control characters other than tab and line ends, so that a peer's text can't drive the terminal.
    public static string FilterControlChars(this string text)
    {
        var builder = new StringBuilder(text.Length);

        foreach (var c in text)
        {
            if (!char.IsControl(c) || c == '\t' || c == '\r' || c == '\n')
            {
                builder.Append(c);
            }
        }

        return builder.ToString();
    }

    private static bool IsSeparator(char c, bool isRemote) => c == '/' || (!isRemote && c == Path.DirectorySeparatorChar);

    public static int IndexOfLastSeparator(this string path, bool isRemote)
    {
        for (var i = path.Length - 1; i >= 0; i--)
        {
            if (IsSeparator(path[i], isRemote))
            {
                return i;
            }
        }

        return -1;
    }

    // Remove the separators that end a path (not the root's), telling whether there was one.
    public static string RemoveSlashTerminator(this string path, bool isRemote, out bool isDirectory)
    {
        var end = path.Length;

        while (end > 1 && IsSeparator(path[end - 1], isRemote))
        {
            end--;
        }

        isDirectory = end < path.Length;
        return path[..end];
    }

    // A directory path ending with one separator.
    public static string DuplicateDirectoryPath(this string path, bool isRemote)
    {
        if (path.Length > 0 && IsSeparator(path[^1], isRemote))
        {
            return path;
        }

        return path + (isRemote ? '/' : Path.DirectorySeparatorChar);
    }

    public static string LastPathComponent(this string path, bool isRemote) => path[(path.IndexOfLastSeparator(isRemote) + 1)..];

    public static string RemoveLastPathComponent(this string path, bool isRemote)
    {
        var index = path.IndexOfLastSeparator(isRemote);
        return index < 0 ? string.Empty : path[..index];
    }

    public static (string, string) SplitLastComponent(this string path, bool isRemote)
    {
        var index = path.IndexOfLastSeparator(isRemote);
        return index < 0 ? (string.Empty, path) : (path[..index], path[(index + 1)..]);
    }
}
