// Stand-in for Xamarin.Mac's Foundation.NSFileManager: file attributes over System.IO.
using System;
using System.IO;

namespace Foundation
{
    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager => new NSFileManager();

        public static NSString ModificationDate { get; } = new NSString("NSFileModificationDate");

        public bool FileExists(string path, ref bool isDirectory)
        {
            isDirectory = Directory.Exists(path);
            return isDirectory || File.Exists(path);
        }

        public NSFileAttributes GetAttributes(string path, out NSError error)
        {
            error = null;

            try
            {
                if (Directory.Exists(path))
                {
                    return new NSFileAttributes { Size = 0, ModificationDate = (NSDate)Directory.GetLastWriteTimeUtc(path) };
                }

                var info = new FileInfo(path);
                return new NSFileAttributes { Size = (ulong)info.Length, ModificationDate = (NSDate)info.LastWriteTimeUtc };
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                error = new NSError(ex.Message);
                return null;
            }
        }

        public bool SetAttributes(NSDictionary attributes, string path, out NSError error)
        {
            error = null;

            try
            {
                if (attributes.Values.TryGetValue(ModificationDate, out var value) && value is NSDate date)
                {
                    if (Directory.Exists(path))
                    {
                        Directory.SetLastWriteTimeUtc(path, (DateTime)date);
                    }
                    else
                    {
                        File.SetLastWriteTimeUtc(path, (DateTime)date);
                    }
                }

                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                error = new NSError(ex.Message);
                return false;
            }
        }
    }

    public class NSFileAttributes
    {
        public ulong? Size { get; set; }

        public NSDate ModificationDate { get; set; }
    }
}
