using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Forms
{
    public interface ITreeConnectionSource
    {
        Connection[] CurrentConnections { get; }

        IEnumerable<Client.ITreeListNode> CurrentSelectedNodes { get; }
    }
}

namespace Daldevel.RemoteDesktopManager.Client
{
    public interface ITreeListNode
    {
        object Tag { get; }

        ITreeListNode ParentNode { get; }
    }
}
