// Stand-in for Xamarin.Mac's Foundation.NSFileHandle: reads and writes over a FileStream.
using System;
using System.IO;

namespace Foundation
{
    public class NSFileHandle : NSObject
    {
        private readonly FileStream stream;

        private NSFileHandle(FileStream stream)
        {
            this.stream = stream;
        }

        public static NSFileHandle OpenRead(string path)
        {
            try
            {
                return new NSFileHandle(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return null;
            }
        }

        public static NSFileHandle OpenWriteUrl(NSUrl url, out NSError error)
        {
            error = null;

            try
            {
                return new NSFileHandle(new FileStream(url.Path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                error = new NSError(ex.Message);
                return null;
            }
        }

        public ulong Seek(ulong offset, out NSError error) => (ulong)Do(() => stream.Seek((long)offset, SeekOrigin.Begin), out error);

        public NSData Read(nuint length, ref NSError error)
        {
            var buffer = new byte[(int)length];
            int read = (int)Do(() => stream.Read(buffer, 0, buffer.Length), out error);
            Array.Resize(ref buffer, read);
            return NSData.FromArray(buffer);
        }

        public void Write(NSData data, out NSError error)
        {
            var bytes = data.ToArray();
            Do(() => { stream.Write(bytes, 0, bytes.Length); return 0; }, out error);
        }

        public bool Synchronize(out NSError error)
        {
            Do(() => { stream.Flush(true); return 0; }, out error);
            return error == null;
        }

        private static long Do(Func<long> action, out NSError error)
        {
            error = null;

            try
            {
                return action();
            }
            catch (IOException ex)
            {
                error = new NSError(ex.Message);
                return 0;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                stream.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
