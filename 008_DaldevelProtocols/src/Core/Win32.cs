using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace Daldevel.Protocols.Core;

// Windows error texts and the user's SID, for the Windows-only paths (CAPI, Pageant, SSPI).
internal static class Win32
{
    public static string GetError(int error) => $"{new Win32Exception(error).Message} (0x{error:X8})";

    public static string GetLastError() => GetError(Marshal.GetLastPInvokeError());

    [SupportedOSPlatform("windows")]
    public static byte[]? GetUserSid()
    {
        using var identity = WindowsIdentity.GetCurrent();
        if (identity.User == null)
            return null;
        var sid = new byte[identity.User.BinaryLength];
        identity.User.GetBinaryForm(sid, 0);
        return sid;
    }
}
