using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Daldevel.Protocols.Core;

internal class KnownHosts
{
    internal static string GetKnownHostsPath()
    {
        var basePath = OperatingSystem.IsWindows()
            ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)
            : Environment.GetEnvironmentVariable("HOME") ??
              throw new InvalidOperationException("HOME environment variable is not set.");

        return Path.Combine(basePath, ".ssh", "known_hosts");
    }

    public static void Add(string path, string host, int port, PublicKey hostPublicKey)
    {
        if (port != 22)
        {
            host = $"[{host}]:{port}";
        }

        var hostBase64 = PublicKey.Base64Blob(hostPublicKey, true);
        var entry = $"{host} {hostPublicKey.TypeName} {hostBase64}\n";

        if (!File.Exists(path))
        {
            File.WriteAllText(path, entry);
            return;
        }

        // Existence was asserted so some errors are to be expected
        var contents = File.ReadAllText(path);

        if (!contents.EndsWith('\n'))
        {
            contents += '\n';
        }

        var offset = contents.IndexOf(hostBase64);

        if (offset < 0)
        {
            File.WriteAllText(path, contents + entry);
            return;
        }

        var lineStart = contents.Substring(0, offset).LastIndexOf('\n') + 1;

        if (contents[lineStart..offset].StartsWith("@cert-authority"))
        {
            return;
        }

        // Get string of host names
        var match = System.Text.RegularExpressions.Regex.Match(contents[lineStart..offset], @"^(\S+)\s+\S+");

        if (!match.Success)
        {
            return;
        }

        string hosts = match.Groups[1].Value;

        if (hosts.Split(',').Contains(host))
        {
            return;
        }

        int index = lineStart + match.Groups[1].Index;
        string newContents = contents[..index] + hosts + "," + host + contents[(index + hosts.Length)..];

        File.WriteAllText(path, newContents);
    }

    public static string FingerprintFromKey(PublicKey hostPublicKey)
    {
        var buffer = new WorkBuffer(100);
        hostPublicKey.AppendPublicBlob(buffer);
        return Convert.ToBase64String(SHA256.HashData(buffer.AsSpan(4))).TrimEnd('=');
    }

    public static bool Verify(string path, string hostName, int port, string hostPublicKey, bool isCa)
    {
        // If file does not exist then it can not be verified
        if (!File.Exists(path))
        {
            return false;
        }
        
        if (port != 22)
        {
            hostName = $"[{hostName}]:{port}";
        }

        var lines = File.ReadAllText(path).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        var pattern = @"^(\S+)\s+(\S+)\s+([A-Za-z0-9+/=]+)";
        var regex = new System.Text.RegularExpressions.Regex(pattern);
        
        foreach (var entry in lines)
        {
            string line = entry.Trim();
            if (line.StartsWith('#'))
            {
                continue;
            }

            // If signature comes from certificate authority then accept only lines which use that syntax
            // (And vice versa, reject lines with non-CA syntax)
            if (line.StartsWith("@cert-authority"))
            {
                // Match row prefix
                if (!isCa)
                {
                    continue;
                }

                line = line[15..].Trim();
            }
            else if (isCa)
            {
                continue;
            }

            // Get string of host names
            var match = regex.Match(line);

            if (!match.Success || match.Groups[3].Value != hostPublicKey)
            {
                continue;
            }

            // Compare our known verification with the host names we have listed. If not found on a verbatim basis,
            // try checking by globbing. This is not a perfect algorithm, there exist edge cases where it will not work
            // (eg. overlapping globs), but it's definitely sufficient for the most common cases. 

            var hostNames = match.Groups[1].Value.Split(',');
            
            foreach (var testHost in hostNames)
            {
                if (testHost == hostName || IsHashedHost(testHost, hostName))
                {
                    return true;
                }

                // Not strictly per spec, but symmetrical handling of wildcarding in both directions
                if (testHost.Contains('*'))
                {
                    // Escape all regex metacharacters, then replace * with .*
                    var entryPattern = "^" + Regex.Escape(testHost).Replace(@"\*",".*") + "$";
                    if (Regex.IsMatch(hostName, entryPattern, RegexOptions.IgnoreCase))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    // A host hashed as ssh-keygen -H writes it: |1|base64(salt)|base64(HMAC-SHA1 of the host name keyed by the salt).
    private static bool IsHashedHost(string entry, string hostName)
    {
        var parts = entry.Split('|');
        if (parts.Length != 4 || parts[1] != "1")
        {
            return false;
        }

        try
        {
            var hash = HMACSHA1.HashData(Convert.FromBase64String(parts[2]), System.Text.Encoding.UTF8.GetBytes(hostName));
            return Convert.ToBase64String(hash) == parts[3];
        }
        catch (FormatException)
        {
            return false;
        }
    }
}
