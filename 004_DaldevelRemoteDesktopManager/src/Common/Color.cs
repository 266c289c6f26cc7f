using System;
using System.Globalization;
using SkiaSharp;

namespace Daldevel.RemoteDesktopManager.Common
{
    /// <summary>
    /// A colour of the image palettes, by name (the named colours that SkiaSharp knows) or as #RRGGBB.
    /// </summary>
    public sealed class Color
    {
        private Color(SKColor value)
        {
            Value = value;
        }

        public SKColor Value { get; }

        public string Hex => $"#{Value.Red:X2}{Value.Green:X2}{Value.Blue:X2}";

        private static Color FromHex(string hex) => SKColor.TryParse(hex, out SKColor value) ? new Color(value) : null;

        /// <summary>
        /// The colour of a name such as "Red" or "#FF0000", or null.
        /// </summary>
        public static Color FromName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            name = name.Trim();
            if (name.StartsWith("#", StringComparison.Ordinal))
            {
                return FromHex(name);
            }
            var field = typeof(SKColors).GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.IgnoreCase);
            return field?.GetValue(null) is SKColor color ? new Color(color) : null;
        }
    }

    public enum ImageEffect
    {
        None,
        Disabled,
        Selected
    }
}
