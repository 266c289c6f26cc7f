using System.Text;

namespace Daldevel.Protocols.Core;

internal partial class Scp
{
    // The root of a Windows server lists its drives ("wmic logicaldisk get name": a "Name" title, then "C:" lines),
    // each as the directory "/C" that AppendPathToRequest turns back into "C:".
    private static void GetWindowsRootItems(ReadOnlySpan<byte> reply, TransferList transfer)
    {
        foreach (var line in Encoding.UTF8.GetString(reply).Split('\n'))
        {
            var name = line.Trim();
            if (name.Length == 2 && char.IsLetter(name[0]) && name[1] == ':')
            {
                transfer.listItems.Add(new ListItem { FileName = name[..1], IsDirectory = true });
            }
        }
    }
}
