/*
 * Holds stateless static helpers used across the protocols: epoch time conversion, file-system
 * lookups, HTTP Basic credentials, packing an index into an id, reading a stream up to a delimiter
 * byte, and splitting a command line into arguments. None keeps state, so each can be called on
 * its own in any order.
 */
using System.IO;
using System.Numerics;
using System.Text;

namespace Daldevel.Protocols.Core;

internal static class Helper
{
    public static DateTime DateTimeFromUtcEpoch(int time)
    {
        DateTime epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The argument counts seconds from the Unix epoch. For example, 86400 lands exactly one
        // day after it, and the result is then shown in the local time zone.
        return epoch.AddSeconds(time).ToLocalTime();
    }

    public static FileType FileItemType(string path)
    {
        try
        {
            var attr = File.GetAttributes(path);
            if (attr.HasFlag(FileAttributes.Directory))
            {
                return FileType.DIR;
            }
            else
            {
                return FileType.FILE;
            }
        }
        catch (Exception e)
        {
            // Only a missing file or directory maps to NOT_FOUND. Any other error, such as denied
            // access, still propagates to the caller.
            if (e is DirectoryNotFoundException || e is FileNotFoundException)
            {
                return FileType.NOT_FOUND;
            }
            throw;
        }
    }

    public static FileStream? FileNew(string path, bool isOverwrite)
    {
        if (!isOverwrite && File.Exists(path))
        {
            return null;
        }
        // With isOverwrite set, File.Create truncates an existing file. Without it, an existing
        // path yields null instead of a stream.
        return File.Create(path);
    }

    public static string HttpAuthBasicData(string user, string password)
    {
        string data = user + ":" + password;
        // For user a and password b, the text a:b is encoded as YTpi.
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(data));
    }

    public static int IndexedId(int id, int index)
    {
        // The index moves into the upper 16 bits, so id 5 with index 2 gives 5 + 131072 = 131077.
        // Large indexes wrap silently instead of throwing.
        return unchecked(id + (index << 16));
    }

    public static async Task ReadUntilAsync(this Stream stream, Core.WorkBuffer buffer, byte ender, CancellationToken cancellationToken)
    {
        do
        {
            // Reads exactly one byte per pass at the buffer's current end, so the delimiter stays
            // as the last byte. If the stream ends first, ReadExactlyAsync throws.
            await stream.ReadExactlyAsync(buffer.AllocMemory(buffer.Size, 1), cancellationToken);
        } while (buffer[buffer.Size - 1] != ender);
    }

    public static List<string> SplitCommandLine(string commandLine)
    {
        var result = new List<string>();
        var current = new StringBuilder();
        var inQuotes = false;

        var i = 0;
        while (i < commandLine.Length)
        {
            // Skip whitespace separating arguments.
            while (i < commandLine.Length && char.IsWhiteSpace(commandLine[i]))
            {
                i++;
            }

            if (i >= commandLine.Length)
            {
                break;
            }

            while (i < commandLine.Length)
            {
                var c = commandLine[i];

                if (c == '\"')
                {
                    // Quotes are escaped by \", or by a pair of quotes " inside a string containing quotes.
                    if (inQuotes && i + 1 < commandLine.Length && commandLine[i + 1] == '\"')
                    {
                        // Unescape pair of quote by appending only one of them.
                        current.Append('\"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == '\\')
                {
                    // Following backslashes which may escape a quote.
                    var escapeBegin = i;
                    while (i < commandLine.Length && commandLine[i] == '\\')
                    {
                        i++;
                    }

                    // An even run of backslashes before a quote yields half as many backslashes
                    // and toggles quoting. An odd run also turns the quote into a literal, so
                    // three backslashes and a quote give one backslash and a quote.
                    if (i < commandLine.Length && commandLine[i] == '\"')
                    {
                        var backslashCount = i - escapeBegin;
                        current.Append(commandLine.AsSpan(escapeBegin, backslashCount / 2));
                        if (backslashCount % 2 == 0)
                        {
                            inQuotes = !inQuotes;
                        }
                        else
                        {
                            current.Append('\"');
                        }
                    }
                    else
                    {
                        // Backslashes not followed by a quote are kept as written. The character
                        // after them is appended here because the i++ below would otherwise skip
                        // it.
                        current.Append(commandLine.AsSpan(escapeBegin, i - escapeBegin));
                        if (i < commandLine.Length && !inQuotes && char.IsWhiteSpace(commandLine[i]))
                        {
                            break;
                        }
                        if (i < commandLine.Length)
                        {
                            current.Append(commandLine[i]);
                        }
                    }
                }
                else if (!inQuotes && char.IsWhiteSpace(c))
                {
                    break;
                }
                else
                {
                    current.Append(c);
                }

                i++;
            }

            // Reaching the end inside an open quote still adds the argument, and a bare pair of
            // quotes adds an empty string.
            result.Add(current.ToString());
            current = new StringBuilder();
        }

        return result;
    }

    public static byte ToByte(this bool value) 
    {
        return value ? (byte)1 : (byte)0;
    }
}
