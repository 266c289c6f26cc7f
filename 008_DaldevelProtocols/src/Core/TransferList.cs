using System.Collections.Generic;

namespace Daldevel.Protocols.Core;

// Show information about a file or a directory.
internal class TransferList : Transfer
{
    public readonly List<ListItem> listItems = new List<ListItem>();
    public string destPath; // home or path without final slash
    public bool isShowHidden = false;
    public bool isDirectory; // The client told us this is a directory to list

    public TransferList(string item, bool forceDirectory = false)
    {
        destPath = item.RemoveSlashTerminator(true, out isDirectory);
        isDirectory |= forceDirectory;
    }

    public void SetPath(string item, bool isDirectory)
    {
        destPath = item.RemoveSlashTerminator(true, out _);
        this.isDirectory = isDirectory;
        listItems.Clear();
    }
}
