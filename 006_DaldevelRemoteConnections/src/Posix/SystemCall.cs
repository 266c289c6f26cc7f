using System.Runtime.InteropServices;

namespace Daldevel.Posix
{
    public static class SystemCall
    {
        [DllImport("libc", SetLastError = true)]
        public static extern int setenv(string name, string value, int overwrite);
    }
}
