// Stand-in of Xamarin.Essentials ColorConverters.FromHex and the Android-only ToPlatformColor extension.
using System;
using System.Globalization;

namespace Xamarin.Essentials
{
    public static class ColorConverters
    {
        /// <summary>Reads "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB" (the '#' is optional).</summary>
        public static System.Drawing.Color FromHex(string hex)
        {
            var h = (hex ?? throw new ArgumentNullException(nameof(hex))).TrimStart('#');
            if (h.Length == 3 || h.Length == 4)
                h = string.Concat(Array.ConvertAll(h.ToCharArray(), c => new string(c, 2)));
            if (h.Length == 6) h = "FF" + h;
            // A wrong length throws FormatException here; Xamarin.Essentials returns Color.Empty
            // instead.
            if (h.Length != 8) throw new FormatException("Not a hex color: " + hex);
            return System.Drawing.Color.FromArgb(int.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }

    public static class PlatformColorExtensions
    {
        public static Android.Graphics.Color ToPlatformColor(this System.Drawing.Color color) =>
            new Android.Graphics.Color(color.R, color.G, color.B, color.A);
    }
}
