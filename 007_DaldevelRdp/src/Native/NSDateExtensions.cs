using System;
using Foundation;

namespace Daldevel.Rdp.Native
{
    internal static class NSDateExtensions
    {
        internal static FILETIME ToFILETIME(this NSDate date)
        {
            long fileTime = date == null ? 0 : ((DateTime)date).ToFileTimeUtc();

            return new FILETIME
            {
                dwLowDateTime = Utilities.LowDWORD((ulong)fileTime),
                dwHighDateTime = Utilities.HighDWORD((ulong)fileTime),
            };
        }
    }
}
