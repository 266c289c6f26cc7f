using System.IO;
using System.Linq;

namespace Daldevel.Rdp.Native
{
    internal static class Utilities
    {
        private static readonly string[] ReservedNames =
        {
            "CON", "PRN", "AUX", "NUL",
            "COM1", "COM2", "COM3", "COM4", "COM5", "COM6", "COM7", "COM8", "COM9",
            "LPT1", "LPT2", "LPT3", "LPT4", "LPT5", "LPT6", "LPT7", "LPT8", "LPT9",
        };

        /// <summary>
        /// Whether a name can be one component of a path on both ends of the connection (Windows rules).
        /// </summary>
        internal static bool IsValidFileNameComponent(string name)
        {
            if (string.IsNullOrEmpty(name) || name == "." || name == "..")
            {
                return false;
            }

            if (name.Any(c => c < 0x20 || "<>:\"/\\|?*".IndexOf(c) >= 0))
            {
                return false;
            }

            if (name.EndsWith(" ") || name.EndsWith("."))
            {
                return false;
            }

            var stem = Path.GetFileNameWithoutExtension(name).ToUpperInvariant();
            return !ReservedNames.Contains(stem);
        }

        internal static uint HighDWORD(ulong value) => (uint)(value >> 32);

        internal static uint LowDWORD(ulong value) => (uint)(value & 0xFFFFFFFF);

        internal static ulong MakeULONG(uint low, uint high) => ((ulong)high << 32) | low;
    }
}
