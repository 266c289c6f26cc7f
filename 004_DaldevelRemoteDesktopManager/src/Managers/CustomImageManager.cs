using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Common;
using Daldevel.Resources;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class CustomImage
    {
        public byte[] Image { get; set; }
    }

    public class CustomImageItem
    {
        public Guid ID { get; set; }

        public string Name { get; set; }

        public CustomImage CustomImage { get; set; } = new CustomImage();
    }

    /// <summary>
    /// The custom images: the default image of a type in other colours ("[palette]" or "[palette;accent]"), images of
    /// the image library by name ("Name" or "Name@PaletteType" for a library SVG drawn in the colours of a kind of entry),
    /// kept in the CustomImages folder of the settings.
    /// </summary>
    public static class CustomImageManager
    {
        private const char PaletteSeparator = '@';
        private static readonly Dictionary<string, Image> cache = new Dictionary<string, Image>(StringComparer.OrdinalIgnoreCase);

        private static string Folder => Path.Combine(FileManager.SettingsDirectory, "CustomImages");

        public static CustomImageItem[] Images
        {
            get
            {
                if (!Directory.Exists(Folder))
                {
                    return Array.Empty<CustomImageItem>();
                }
                return Directory.GetFiles(Folder).Select(file => new CustomImageItem
                {
                    Name = Path.GetFileNameWithoutExtension(file),
                    ID = Guid.TryParse(Path.GetFileNameWithoutExtension(file), out Guid id) ? id : Guid.Empty,
                    CustomImage = new CustomImage { Image = File.ReadAllBytes(file) }
                }).ToArray();
            }
        }

        /// <summary>
        /// The palette and accent colours of a coloured image name ("Red" or "Red;#0000FF", brackets taken off).
        /// </summary>
        public static (Color, Color) ExtractColor(string imageName)
        {
            string[] parts = (imageName ?? string.Empty).Split(';');
            return (Color.FromName(parts[0]), parts.Length > 1 ? Color.FromName(parts[1]) : null);
        }

        public static string GetCustomImageColorHex(string imageName)
        {
            return ExtractColor((imageName ?? string.Empty).Trim('[', ']')).Item1?.Hex;
        }

        public static ImagePaletteType? GetCustomImagePaletteType(string imageName)
        {
            int index = (imageName ?? string.Empty).LastIndexOf(PaletteSeparator);
            return index >= 0 && Enum.TryParse(imageName.Substring(index + 1), true, out ImagePaletteType type) ? type : null;
        }

        public static string GetCustomSvgName(string imageName)
        {
            string name = SplitName(imageName);
            CustomImageItem item = Find(name);
            return item != null && Managers.ImageManager.IsSvgBytes(item.CustomImage.Image) ? name : null;
        }

        /// <summary>
        /// An SVG drawn in its palette colour, the colour of the accent SVG in place of its accent colour.
        /// </summary>
        public static Image GetThemedSvgImage(string imageName, string svgRaw, string accentSvgRaw, int size)
        {
            return Managers.ImageManager.ConvertSvgToImage(string.IsNullOrEmpty(accentSvgRaw) ? svgRaw : ImageResources.MergeAccent(svgRaw, accentSvgRaw), size);
        }

        public static Image LoadCustomLargeImage(string imageName) => Load(imageName, 32);

        public static Image LoadCustomSmallImage(string imageName) => Load(imageName, 16);

        public static void SaveImage(Connection connection, bool cacheOnly = false)
        {
            if (connection == null || !connection.HasImage || string.IsNullOrEmpty(connection.ImageName) || Managers.ImageManager.IsDefaultColoredImage(connection))
            {
                return;
            }
            lock (cache)
            {
                cache.Remove(connection.ImageName + ":16");
                cache.Remove(connection.ImageName + ":32");
            }
            if (!cacheOnly)
            {
                Directory.CreateDirectory(Folder);
                File.WriteAllBytes(Path.Combine(Folder, SplitName(connection.ImageName) + (Managers.ImageManager.IsSvgBytes(connection.Image) ? ".svg" : ".png")), connection.Image);
            }
        }

        private static Image Load(string imageName, int size)
        {
            if (string.IsNullOrEmpty(imageName))
            {
                return null;
            }
            string key = imageName + ":" + size;
            lock (cache)
            {
                if (cache.TryGetValue(key, out Image cached))
                {
                    return cached;
                }
            }
            CustomImageItem item = Find(SplitName(imageName));
            if (item == null)
            {
                return null;
            }
            ImagePaletteType? palette = GetCustomImagePaletteType(imageName);
            byte[] bytes = item.CustomImage.Image;
            Image image = palette != null && Managers.ImageManager.IsSvgBytes(bytes)
                ? Managers.ImageManager.ConvertSvgToImage(ImageResources.ApplyPalette(System.Text.Encoding.UTF8.GetString(bytes), palette.Value), size)
                : Managers.ImageManager.GetImageFromImageBytes(bytes, size);
            lock (cache)
            {
                cache[key] = image;
            }
            return image;
        }

        private static string SplitName(string imageName)
        {
            int index = (imageName ?? string.Empty).LastIndexOf(PaletteSeparator);
            return index >= 0 ? imageName.Substring(0, index) : imageName;
        }

        private static CustomImageItem Find(string name)
        {
            return Images.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
