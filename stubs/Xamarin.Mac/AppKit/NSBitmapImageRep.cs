// Stand-in for Xamarin.Mac's AppKit.NSBitmapImageRep: decodes an uncompressed BMP or TIFF (other formats: PNG, JPEG,
// ICO, GIF... through SkiaSharp) into 8-bit RGBA pixels and writes them as BMP (32-bit), uncompressed TIFF (RGBA) or PNG.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using Foundation;
using SkiaSharp;

namespace AppKit
{
    public enum NSBitmapImageFileType : ulong
    {
        Tiff = 0,
        Bmp = 1,
        Png = 4,
    }

    public class NSBitmapImageRep : NSImageRep
    {
        private readonly int width;

        private readonly int height;

        // top-down RGBA rows
        private readonly byte[] pixels;

        public NSBitmapImageRep(NSData data)
        {
            var bytes = data.ToArray();

            if (bytes.Length >= 2 && bytes[0] == 'B' && bytes[1] == 'M')
            {
                (width, height, pixels) = ReadBmp(bytes);
            }
            else if (bytes.Length >= 8 && (bytes[0] == 'I' && bytes[1] == 'I' || bytes[0] == 'M' && bytes[1] == 'M'))
            {
                (width, height, pixels) = ReadTiff(bytes);
            }
            else
            {
                (width, height, pixels) = ReadOther(bytes);
            }
        }

        internal NSBitmapImageRep(int width, int height, byte[] pixels)
        {
            this.width = width;
            this.height = height;
            this.pixels = pixels;
        }

        public override int PixelsWide => width;

        public override int PixelsHigh => height;

        public NSData RepresentationUsingTypeProperties(NSBitmapImageFileType storageType, NSDictionary properties)
        {
            return storageType == NSBitmapImageFileType.Png ? NSData.FromArray(WritePng()) : RepresentationUsingTypeProperties(storageType);
        }

        private static (int, int, byte[]) ReadOther(byte[] b)
        {
            using var bitmap = SKBitmap.Decode(b);
            if (bitmap == null)
            {
                throw new ArgumentException("not an image");
            }
            using var rgba = new SKBitmap(new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul));
            bitmap.CopyTo(rgba, SKColorType.Rgba8888);
            using (var canvas = new SKCanvas(rgba))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.DrawBitmap(bitmap, 0, 0);
            }
            return (bitmap.Width, bitmap.Height, rgba.Bytes);
        }

        private byte[] WritePng()
        {
            var info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using var bitmap = new SKBitmap();
            var handle = System.Runtime.InteropServices.GCHandle.Alloc(pixels, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                bitmap.InstallPixels(info, handle.AddrOfPinnedObject(), width * 4);
                using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
                return data.ToArray();
            }
            finally
            {
                handle.Free();
            }
        }

        public NSData TiffRepresentation => NSData.FromArray(WriteTiff());

        public NSData RepresentationUsingTypeProperties(NSBitmapImageFileType storageType)
        {
            return NSData.FromArray(storageType == NSBitmapImageFileType.Bmp ? WriteBmp() : WriteTiff());
        }

        private static (int, int, byte[]) ReadBmp(byte[] b)
        {
            int offBits = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(10));
            int w = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(18));
            int h = BinaryPrimitives.ReadInt32LittleEndian(b.AsSpan(22));
            int bpp = BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(28));

            if (bpp != 24 && bpp != 32)
            {
                throw new NotSupportedException($"{bpp}-bit BMP");
            }

            bool bottomUp = h > 0;
            h = Math.Abs(h);
            int stride = (w * bpp / 8 + 3) & ~3;
            var px = new byte[w * h * 4];

            for (int y = 0; y < h; y++)
            {
                int row = offBits + (bottomUp ? h - 1 - y : y) * stride;

                for (int x = 0; x < w; x++)
                {
                    int s = row + x * (bpp / 8);
                    int d = (y * w + x) * 4;
                    px[d] = b[s + 2];
                    px[d + 1] = b[s + 1];
                    px[d + 2] = b[s];
                    px[d + 3] = bpp == 32 ? b[s + 3] : (byte)255;
                }
            }

            return (w, h, px);
        }

        private byte[] WriteBmp()
        {
            int size = 14 + 40 + pixels.Length;
            var b = new byte[size];
            b[0] = (byte)'B';
            b[1] = (byte)'M';
            BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(2), size);
            BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(10), 54);
            BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(14), 40);
            BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(18), width);
            BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(22), height);
            BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(26), 1);
            BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(28), 32);
            BinaryPrimitives.WriteInt32LittleEndian(b.AsSpan(34), pixels.Length);

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int s = (y * width + x) * 4;
                    int d = 54 + ((height - 1 - y) * width + x) * 4;
                    b[d] = pixels[s + 2];
                    b[d + 1] = pixels[s + 1];
                    b[d + 2] = pixels[s];
                    b[d + 3] = pixels[s + 3];
                }
            }

            return b;
        }

        private static (int, int, byte[]) ReadTiff(byte[] b)
        {
            bool le = b[0] == 'I';
            uint U16(int o) => le ? BinaryPrimitives.ReadUInt16LittleEndian(b.AsSpan(o)) : BinaryPrimitives.ReadUInt16BigEndian(b.AsSpan(o));
            uint U32(int o) => le ? BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan(o)) : BinaryPrimitives.ReadUInt32BigEndian(b.AsSpan(o));

            int ifd = (int)U32(4);
            int entries = (int)U16(ifd);
            var tags = new Dictionary<uint, uint[]>();

            for (int i = 0; i < entries; i++)
            {
                int e = ifd + 2 + i * 12;
                uint tag = U16(e), type = U16(e + 2), count = U32(e + 4);
                int itemSize = type == 3 ? 2 : 4;
                int at = count * itemSize <= 4 ? e + 8 : (int)U32(e + 8);
                var values = new uint[count];

                for (int j = 0; j < count; j++)
                {
                    values[j] = type == 3 ? U16(at + j * 2) : U32(at + j * 4);
                }

                tags[tag] = values;
            }

            int w = (int)tags[256][0], h = (int)tags[257][0];
            int samples = tags.TryGetValue(277, out var spp) ? (int)spp[0] : 1;

            if ((tags.TryGetValue(259, out var compression) && compression[0] != 1) || samples < 3)
            {
                throw new NotSupportedException("compressed or non-RGB TIFF");
            }

            var data = new List<byte>();
            var offsets = tags[273];
            var counts = tags[279];

            for (int i = 0; i < offsets.Length; i++)
            {
                data.AddRange(new ArraySegment<byte>(b, (int)offsets[i], (int)counts[i]));
            }

            var px = new byte[w * h * 4];

            for (int i = 0; i < w * h; i++)
            {
                px[i * 4] = data[i * samples];
                px[i * 4 + 1] = data[i * samples + 1];
                px[i * 4 + 2] = data[i * samples + 2];
                px[i * 4 + 3] = samples > 3 ? data[i * samples + 3] : (byte)255;
            }

            return (w, h, px);
        }

        private byte[] WriteTiff()
        {
            const int entryCount = 9;
            int ifd = 8;
            int bitsAt = ifd + 2 + entryCount * 12 + 4;
            int dataAt = bitsAt + 8;
            var b = new byte[dataAt + pixels.Length];
            b[0] = b[1] = (byte)'I';
            BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(2), 42);
            BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(4), (uint)ifd);
            BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(ifd), entryCount);

            int n = 0;
            void Entry(ushort tag, ushort type, uint count, uint value)
            {
                int e = ifd + 2 + n++ * 12;
                BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(e), tag);
                BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(e + 2), type);
                BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(e + 4), count);
                if (type == 3 && count == 1)
                    BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(e + 8), (ushort)value);
                else
                    BinaryPrimitives.WriteUInt32LittleEndian(b.AsSpan(e + 8), value);
            }

            Entry(256, 4, 1, (uint)width);
            Entry(257, 4, 1, (uint)height);
            Entry(258, 3, 4, (uint)bitsAt);
            Entry(259, 3, 1, 1);
            Entry(262, 3, 1, 2);
            Entry(273, 4, 1, (uint)dataAt);
            Entry(277, 3, 1, 4);
            Entry(279, 4, 1, (uint)pixels.Length);
            Entry(338, 3, 1, 2);

            for (int i = 0; i < 4; i++)
            {
                BinaryPrimitives.WriteUInt16LittleEndian(b.AsSpan(bitsAt + i * 2), 8);
            }

            pixels.CopyTo(b, dataAt);
            return b;
        }
    }
}
