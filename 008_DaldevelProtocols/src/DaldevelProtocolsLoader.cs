/*
 * Exposes a settable loaded flag and two library-loading entry points whose bodies do nothing.
 */
#nullable enable

namespace Daldevel.Protocols
{
    public class DaldevelProtocolsLoader
    {
        public static bool IsLoaded { get; set; } = false;

        public static void Absolute(string path)
        {
        }

        public static void LoadLibrary()
        {
        }
    }
}
