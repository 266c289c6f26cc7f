using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// One command of a macro typed into the built-in terminal.
    /// </summary>
    [Serializable]
    public class TerminalMacro
    {
        public string Macro { get; set; }
    }
}
