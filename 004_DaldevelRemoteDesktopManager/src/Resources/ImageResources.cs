using System.Collections.Generic;
using System.Text.RegularExpressions;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Common;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.Resources
{
}

// Declared in Daldevel, where every part of the program sees it (some files import Daldevel.Resources, some don't).
namespace Daldevel
{
    // The product's images are not part of the sources: each one is a blank placeholder of the right size, and each
    // SVG image of a name is the same rounded square, drawn in the colour of its palette with an accent in its middle.
    public static class ImageResources
    {
        private const int LargeSize = 32;
        private const int SmallSize = 16;
        private const string MainColor = "currentColor";
        private const string AccentColor = "#FFFFFF";
        private const string SvgTemplate = "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"32\" height=\"32\" viewBox=\"0 0 32 32\"><title>{0}</title><rect x=\"2\" y=\"2\" width=\"28\" height=\"28\" rx=\"6\" fill=\"{1}\"/><rect x=\"10\" y=\"10\" width=\"12\" height=\"12\" rx=\"2\" fill=\"{2}\"/></svg>";

        private static readonly Dictionary<ImagePaletteType, string> PaletteColors = new Dictionary<ImagePaletteType, string>
        {
            [ImagePaletteType.Session] = "#1F6FB2",
            [ImagePaletteType.Group] = "#E3A21A",
            [ImagePaletteType.Credential] = "#B8860B",
            [ImagePaletteType.Contact] = "#6A4C93",
            [ImagePaletteType.DataEntry] = "#2E8B57",
            [ImagePaletteType.Document] = "#C0392B",
            [ImagePaletteType.Tool] = "#5D6D7E",
            [ImagePaletteType.Sync] = "#16A085",
            [ImagePaletteType.VPN] = "#8E44AD",
            [ImagePaletteType.PowerShell] = "#012456"
        };

        public static ISvgConverterService SvgConverterService { get; } = new ImageManager.SvgConverterService();

        public static Image GetSectionImage(string name) => Placeholder(name, LargeSize);

        public static string GetSvgRaw(string name, Color color) => string.Format(SvgTemplate, name, color?.Hex ?? MainColor, AccentColor);

        public static string ApplyPalette(string svg, ImagePaletteType paletteType) => svg.Replace(MainColor, PaletteColors[paletteType]);

        /// <summary>
        /// The SVG with the main colour of the accent SVG in place of its accent colour.
        /// </summary>
        public static string MergeAccent(string svg, string accentSvg)
        {
            Match accent = Regex.Match(accentSvg, "fill=\"([^\"]+)\"");
            return accent.Success ? svg.Replace("fill=\"" + AccentColor + "\"", accent.Value) : svg;
        }

        // The same image for the same name, colours and size, as the image lists compare them by reference.
        private static readonly Dictionary<string, Image> svgImages = new Dictionary<string, Image>();

        private static Image Convert(string svg, string name, int size)
        {
            string key = svg + ":" + size;
            lock (svgImages)
            {
                if (svgImages.TryGetValue(key, out Image cached))
                {
                    return cached;
                }
            }
            // Drawn on the main thread: not while the cache is locked.
            Image image = SvgConverterService.Convert(svg, name, size);
            lock (svgImages)
            {
                return svgImages.TryAdd(key, image) ? image : svgImages[key];
            }
        }

        public static Image GetSvgImage(string name, ImagePaletteType paletteType, int size)
        {
            return Convert(ApplyPalette(GetSvgRaw(name, null), paletteType), name, size);
        }

        public static Image GetSvgLargeImage(string name, ImagePaletteType paletteType) => GetSvgImage(name, paletteType, LargeSize);

        public static Image GetSvgSmallImage(string name, ImagePaletteType paletteType) => GetSvgImage(name, paletteType, SmallSize);

        public static Image GetSvgLargeImage(string name, Color color) => Convert(GetSvgRaw(name, color), name, LargeSize);

        public static Image GetSvgSmallImage(string name, Color color) => Convert(GetSvgRaw(name, color), name, SmallSize);

        private static Image Placeholder(string name, int size)
        {
            return new Image(size, size) { ImageName = name };
        }

        public static Image ContactDefaultLarge => Placeholder(nameof(ContactDefaultLarge), LargeSize);

        public static Image ContactDefaultSmall => Placeholder(nameof(ContactDefaultSmall), SmallSize);

        public static Image CredentialDefaultLarge => Placeholder(nameof(CredentialDefaultLarge), LargeSize);

        public static Image CredentialDefaultSmall => Placeholder(nameof(CredentialDefaultSmall), SmallSize);

        public static Image DashboardOnePasswordLarge => Placeholder(nameof(DashboardOnePasswordLarge), LargeSize);

        public static Image DashboardSessionLarge => Placeholder(nameof(DashboardSessionLarge), LargeSize);

        public static Image DashboardSessionSmall => Placeholder(nameof(DashboardSessionSmall), SmallSize);

        public static Image DataEntryAccountLarge => Placeholder(nameof(DataEntryAccountLarge), LargeSize);

        public static Image DataEntryAccountSmall => Placeholder(nameof(DataEntryAccountSmall), SmallSize);

        public static Image DocumentDefaultLarge => Placeholder(nameof(DocumentDefaultLarge), LargeSize);

        public static Image DocumentDefaultSmall => Placeholder(nameof(DocumentDefaultSmall), SmallSize);

        public static Image GroupFolderLarge => Placeholder(nameof(GroupFolderLarge), LargeSize);

        public static Image GroupFolderSmall => Placeholder(nameof(GroupFolderSmall), SmallSize);

        public static Image GroupRootLarge => Placeholder(nameof(GroupRootLarge), LargeSize);

        public static Image GroupRootSmall => Placeholder(nameof(GroupRootSmall), SmallSize);

        public static Image MacroScriptSessionToolLarge => Placeholder(nameof(MacroScriptSessionToolLarge), LargeSize);

        public static Image MacroScriptSessionToolSmall => Placeholder(nameof(MacroScriptSessionToolSmall), SmallSize);

        public static Image RibbonExecuteMacroLarge => Placeholder(nameof(RibbonExecuteMacroLarge), LargeSize);

        public static Image RibbonTemplateGroupLarge => Placeholder(nameof(RibbonTemplateGroupLarge), LargeSize);

        public static Image RibbonTemplateGroupSmall => Placeholder(nameof(RibbonTemplateGroupSmall), SmallSize);

        public static Image SessionAddOnLarge => Placeholder(nameof(SessionAddOnLarge), LargeSize);

        public static Image SessionAddOnSmall => Placeholder(nameof(SessionAddOnSmall), SmallSize);

        public static Image StatusAddOnMissingLarge => Placeholder(nameof(StatusAddOnMissingLarge), LargeSize);

        public static Image StatusAddOnMissingSmall => Placeholder(nameof(StatusAddOnMissingSmall), SmallSize);

        public static Image StatusConnectedLarge => Placeholder(nameof(StatusConnectedLarge), LargeSize);

        public static Image StatusConnectedSmall => Placeholder(nameof(StatusConnectedSmall), SmallSize);

        public static Image SyncSyncLarge => Placeholder(nameof(SyncSyncLarge), LargeSize);

        public static Image SyncSyncSmall => Placeholder(nameof(SyncSyncSmall), SmallSize);

        public static Image VPNCustomLarge => Placeholder(nameof(VPNCustomLarge), LargeSize);

        public static Image VPNCustomSmall => Placeholder(nameof(VPNCustomSmall), SmallSize);
    }
}
