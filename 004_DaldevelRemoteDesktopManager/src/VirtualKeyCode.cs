namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// Keys by the names of the keyboard simulator, with the virtual key codes of the Mac keyboard.
    /// </summary>
    public enum VirtualKeyCode : ushort
    {
        RETURN = 0x24,
        TAB = 0x30,
        SPACE = 0x31,
        BACK = 0x33,
        ESCAPE = 0x35,
        RWIN = 0x36,
        COMMAND = 0x37,
        LWIN = 0x37,
        LSHIFT = 0x38,
        MENU = 0x3A,
        LMENU = 0x3A,
        CONTROL = 0x3B,
        LCONTROL = 0x3B,
        RSHIFT = 0x3C,
        RCONTROL = 0x3E,
        DELETE = 0x75
    }
}
