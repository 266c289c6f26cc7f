/*
 * Turns a directory listing into ListItem records. GetListItems cuts the buffer into lines and
 * hands each one to ParseListItem, which picks a parser by the line's first byte: '+' for EPLF,
 * 'd', '-' or 'l' for Unix style, and a digit for MS-DOS/IIS style. A parser returns null for a
 * line it cannot read, and such lines are dropped. The Unix parser tries three regex layouts in
 * turn and uses the month tables to read month names.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Daldevel.Protocols.Core;

public class ListItem
{
    public string FileName = string.Empty;
    public long Size;
    public DateTime Modify;
    public bool IsDirectory;
}

static class ListParser
{
    private const int MAX_FIELD_COUNT = 32;

    private struct MonthEntry
    {
        public string Text { get; set; }
        public int Value { get; set; }

        public MonthEntry(string text, int value)
        {
            this.Text = text;
            this.Value = value;
        }
    }

    /// <summary>
    /// Three-letter month abbreviations, matched without regard to case; several spellings map to
    /// the same month and the first match wins.
    /// </summary>
    private static readonly MonthEntry[] months3 =
    {
        new("jan", 1),
        new("ene", 1),
        new("jän", 1),
        new("feb", 2),
        new("fev", 2),
        new("mar", 3),
        new("mär", 3),
        new("apr", 4),
        new("avr", 4),
        new("abr", 4),
        new("may", 5),
        new("mai", 5),
        new("jun", 6),
        new("jul", 7),
        new("aug", 8),
        new("aou", 8),
        new("ago", 8),
        new("aoû", 8),
        new("sep", 9),
        new("oct", 10),
        new("okt", 10),
        new("nov", 11),
        new("dec", 12),
        new("dez", 12),
        new("dic", 12)
    };

    /// <summary>
    /// Two-letter month forms, used only when the listed month token has exactly two letters.
    /// </summary>
    private static readonly MonthEntry[] months2 =
    {
        new("ja", 1),
        new("jr", 1),
        new("fe", 2),
        new("fr", 2),
        new("mr", 3),
        new("ms", 3),
        new("al", 4),
        new("ma", 5),
        new("mi", 5),
        new("jn", 6),
        new("jl", 7),
        new("jt", 7),
        new("au", 8),
        new("at", 8),
        new("se", 9),
        new("oc", 10),
        new("oe", 10),
        new("no", 11),
        new("ne", 11),
        new("de", 12)
    };

    /// <summary>
    /// Picks the table by token length and returns 1 to 12, or 0 for no match or any other length.
    /// A 0 later makes the DateTime constructor throw ArgumentOutOfRangeException, which the Unix
    /// parser catches.
    /// </summary>
    private static int getMonth(string p)
    {
        if (p.Length == 3)
        {
            for (var i = 0; i < months3.Length; i++)
                if (string.Compare(months3[i].Text, p, true) == 0)
                    return months3[i].Value;
        }
        else if (p.Length == 2)
        {
            for (var i = 0; i < months2.Length; i++)
                if (string.Compare(months2[i].Text, p, true) == 0)
                    return months2[i].Value;
        }

        return 0;
    }

    /// <summary>
    /// Each pattern needs whitespace on both sides, so the whole match ends exactly where the file
    /// name begins; group 1 is always the size.
    /// </summary>
    private static readonly Regex SizeMonthDayTime = new Regex(@"\s+(\d+)\s+(\p{L}{2,3})\s+(\d{1,2})\s+(\d{1,2}:\d{2})\s+");
    private static readonly Regex SizeMonthDayYear = new Regex(@"\s+(\d+)\s+(\p{L}{2,3})\s+(\d{1,2})\s+(\d{4})\s+");
    private static readonly Regex SizeDateTime = new Regex(@"\s+(\d+)\s+(\d{4}[-/.]\d{2}[-/.]\d{2})\s+(\d{1,2}:\d{2})\s+");

    // Parse file list
    public static void GetListItems(ReadOnlySpan<byte> listData, List<ListItem> listItems)
    {
        // An empty buffer leaves the caller's list untouched.
        if (listData.Length == 0)
        {
            return;
        }

        var offset = 0;

        while (offset < listData.Length)
        {
            // GetLineSpan must move offset past the line it returns, or this loop never ends.
            var p = listData.GetLineSpan(ref offset);
            var item = ParseListItem(p);

            if (item != null)
            {
                listItems.Add(item);
            }
        }
    }

    /// <summary>
    /// EPLF facts follow a '+' or ',' and are picked by their first character; a tab starts the
    /// file name and ends parsing. Example: "+i12,m1000,s280,/,\tdocs" gives Size 280, Modify 1000
    /// seconds after the Unix epoch, IsDirectory true and FileName "docs". A line with no tab fact
    /// yields null.
    /// </summary>
    private static ListItem? ParseAsEplf(ReadOnlySpan<byte> p)
    {
        if (p[0] != '+')
        {
            return null;
        }

        var result = new ListItem();

        for (var i = 0; i < p.Length; i++)
        {
            if (p[i] == '+' || p[i] == ',')
            {
                // A separator in the last byte has no fact letter after it and is skipped.
                if (i + 1 < p.Length)
                {
                    i++;

                    switch ((char)p[i])
                    {
                        case 'i':
                        case 'r':
                            // Not concerned with local identifier
                            break;

                        case '/':
                            result.IsDirectory = true;
                            break;

                        case 's':
                            result.Size = p.Slice(i + 1).GetNumeric();
                            break;

                        case 'm':
                            var epoch = p.Slice(i + 1).GetNumeric();
                            result.Modify = DateTimeOffset.FromUnixTimeSeconds(epoch).UtcDateTime;
                            break;

                        case '\t':
                            result.FileName = System.Text.Encoding.UTF8.GetString(p.Slice(i + 1));
                            return result;
                    }
                }
            }
        }

        return null;
    }

    // Implement DOSFTPD / IIS style list parsing not in spec but occasionally seen in servers.
    // Example file lines: (Note that MM-DD-YY or DD-MM-YY could apply, indistinguishable from the format).
    // 09-30-20  04:41PM <DIR>      Folder Name Test
    // 11-19-96  09:42PM       47345566 Document Name Here.txt
    private static ListItem? ParseAsMsdos(ReadOnlySpan<byte> p)
    {
        // Lines shorter than 15 bytes cannot hold a date, time, size or marker and a name.
        if (p.Length < 15 || !char.IsDigit((char)p[0]))
        {
            return null;
        }

        var result = new ListItem();
        // Splitting into at most four parts keeps spaces inside the name. Example: "11-19-96
        // 09:42PM  47345566 Document Name Here.txt" yields "11-19-96", "09:42PM", "47345566" and
        // "Document Name Here.txt".
        var components = System.Text.Encoding.UTF8.GetString(p).Split(new[] { ' ', '\t' }, 4, StringSplitOptions.RemoveEmptyEntries);

        if (components.Length < 4)
        {
            return null;
        }

        if (!TryParseDosDateTime(components[0], components[1], out result.Modify))
        {
            return null;
        }

        var given = components[2];

        // A bracketed token such as "<DIR>" marks a directory, and Size stays 0; anything else
        // must parse as a number.
        if (given.StartsWith('<') && given.EndsWith('>'))
        {
            result.IsDirectory = true;
        }
        else if (!long.TryParse(given, out result.Size))
        {
            return null;
        }

        result.FileName = components[3];

        // Filter out parent folders
        if (result.FileName == "." || result.FileName == "..")
        {
            return null;
        }

        return result;
    }

    // Strictly per Unix spec for LIST response, but many SFTP and FTP servers follow this model
    private static ListItem? ParseAsUnix(ReadOnlySpan<byte> p)
    {
        var result = new ListItem();

        var isLink = false;

        // The first character gives the entry type; any other type character rejects the line.
        if (p[0] == 'd')
        {
            result.IsDirectory = true;
        }
        else if (p[0] == 'l')
        {
            // Links do not/should not refer to parent but to a directory within the FTP root
            // Note that ZXTune uses "->" to determine links, because of this in an attempt to process the remainder
            // of the string as the filename the link portion is stripped.
            isLink = true;
        }
        else if (p[0] != '-')
        {
            return null;
        }

        var gotDates = false;
        var line = System.Text.Encoding.UTF8.GetString(p);

        // Example file line:
        // drw-rw-rw-    1 owner    group            0 2020-02-21 21:50 RecycledChecked
        var row = SizeDateTime.Match(line);

        if (row.Success)
        {
            try
            {
                result.Size = long.Parse(row.Groups[1].Value);
                var date = DateOnly.Parse(row.Groups[2].Value);
                var time = TimeOnly.Parse(row.Groups[3].Value);
                result.Modify = new DateTime(date, time);
                gotDates = true;
            }
            catch (FormatException)
            {
            }
        }

        if (!gotDates)
        {
            // Example file line:
            // drw-r--r--    1 owner    group            0 Dec 16 01:52 My Folder Name
            row = SizeMonthDayTime.Match(line);

            if (row.Success)
            {
                try
                {
                    result.Size = long.Parse(row.Groups[1].Value);
                    var month = getMonth(row.Groups[2].Value);
                    var day = int.Parse(row.Groups[3].Value);
                    var time = TimeOnly.Parse(row.Groups[4].Value);
                    // An unknown month gives 0 here, which throws, so the year layout is tried
                    // next.
                    result.Modify = new DateTime(DateTime.Now.Year, month, day, time.Hour, time.Minute, time.Second);
                    gotDates = true;
                }
                catch (Exception ex) when (ex is FormatException or ArgumentOutOfRangeException)
                {
                }
            }
        }

        if (!gotDates)
        {
            // Example file line:
            // -rw-r--r--    1 owner    group         6148 May  1  2009 .DS_Store
            row = SizeMonthDayYear.Match(line);

            if (row.Success)
            {
                try
                {
                    result.Size = long.Parse(row.Groups[1].Value);
                    var month = getMonth(row.Groups[2].Value);
                    var day = int.Parse(row.Groups[3].Value);
                    var year = int.Parse(row.Groups[4].Value);
                    result.Modify = new DateTime(year, month, day);
                    gotDates = true;
                }
                catch (Exception ex) when (ex is FormatException or ArgumentOutOfRangeException)
                {
                    // Unlike the earlier layouts, a failure in this last layout rejects the line
                    // outright.
                    return null;
                }
            }
        }

        if (!gotDates)
        {
            return null;
        }

        // row is always the match that set gotDates, since each later layout is tried only after
        // the earlier ones failed. The name is the rest of the line after that match's trailing
        // whitespace.
        var fileNameOffset = row.Groups[0].Index + row.Groups[0].Length;
        var fileName = line[fileNameOffset..];

        if (isLink)
        {
            // Example: "name -> target" is cut to "name " and then trimmed; an arrow at position 0
            // is left as it is.
            var linkTarget = fileName.IndexOf("->");

            if (linkTarget > 0)
            {
                fileName = fileName.Substring(0, linkTarget);
            }
        }

        result.FileName = fileName.Trim();
        return result;
    }

    /// <summary>
    /// A line starting with any other byte, or an empty line, gives null.
    /// </summary>
    public static ListItem? ParseListItem(ReadOnlySpan<byte> line)
    {
        if (line.Length <= 0)
        {
            return null;
        }

        ListItem? item = null;

        if (line[0] == '+')
        {
            // Empty results fall into this category
            item = ParseAsEplf(line);
        }
        else if (line[0] == 'd' || line[0] == '-' || line[0] == 'l')
        {
            // A large fraction of existing FTP servers follow the Unix list response format
            item = ParseAsUnix(line);
        }
        else if (char.IsDigit((char)line[0]))
        {
            item = ParseAsMsdos(line);
        }

        return item;
    }

    // Try to parse date and time using DOSFTPD / MSDOS formats
    private static bool TryParseDosDateTime(string date, string time, out DateTime dateTime)
    {
        // The AM/PM suffix decides the format set. Each set tries a four-digit year first and then
        // a two-digit one: month first for 12-hour times, day first for 24-hour times.
        string[] formats;

        // AM / PM versions
        if (time.EndsWith("AM", StringComparison.OrdinalIgnoreCase) || time.EndsWith("PM", StringComparison.OrdinalIgnoreCase))
        {
            formats = new[]
            {
                "yyyy-MM-dd hh:mmtt",  // e.g., 2024-12-17 01:52PM
                "MM-dd-yy hh:mmtt",    // e.g., 12-17-24 01:52PM
            };
        }
        else
        {
            // 24-hour format versions
            formats = new[]
            {
                "yyyy-MM-dd HH:mm",   // e.g., 2024-12-17 13:52
                "dd-MM-yy HH:mm"      // e.g., 17-12-24 13:52
            };
        }

        // Parsing uses the invariant culture. Example: "09-30-20 04:41PM" fits "MM-dd-yy hh:mmtt"
        // and gives 30 September 2020 at 16:41.
        return DateTime.TryParseExact(
            $"{date} {time}",
            formats,
            System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None,
            out dateTime);
    }
}
