/*
 * Exposes whether the operating system is 64-bit.
 */
using System;

namespace Daldevel.Rpc.Utils
{
    static class OSInformation 
    {
        public static bool Is64BitOperatingSystem
        {
            get { return Environment.Is64BitOperatingSystem; }
        }
    }
}
