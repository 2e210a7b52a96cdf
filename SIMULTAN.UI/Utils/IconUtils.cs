using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SIMULTAN.UI.Utils
{
    /// <summary>
    /// The size of an icon
    /// </summary>
    public enum IconSize
    {
        /// <summary>16 x 16 pixels</summary>
        Small,
        /// <summary>24 x 24 pixels</summary>
        Medium,
        /// <summary>32 x 32 pixels</summary>
        Large,
    }

    /// <summary>
    /// Gets the icons the operating system shows for files
    /// </summary>
    public static class IconUtils
    {
        private static Dictionary<(string, IconSize), ImageSource> cache = new Dictionary<(string, IconSize), ImageSource>();

        /// <summary>
        /// Returns the edge length in pixels of an icon size
        /// </summary>
        /// <param name="size">The icon size</param>
        /// <returns>The edge length in pixels</returns>
        public static int PixelSize(IconSize size)
        {
            switch (size)
            {
                case IconSize.Small:
                    return 16;
                case IconSize.Medium:
                    return 24;
                default:
                    return 32;
            }
        }

        /// <summary>
        /// Returns the icon the operating system shows for a file. Icons are cached per file extension.
        /// </summary>
        /// <param name="path">The path of the file</param>
        /// <param name="size">The size of the icon</param>
        /// <returns>The icon, or null when the file does not exist or has no icon</returns>
        public static ImageSource GetIcon(string path, IconSize size)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;

            var key = (Path.GetExtension(path).ToLowerInvariant(), size);
            // Executables and shortcuts have icons of their own
            bool cacheable = key.Item1 != ".exe" && key.Item1 != ".lnk" && key.Item1 != ".ico";
            if (cacheable && cache.TryGetValue(key, out var cached))
                return cached;

            ImageSource result = null;
            try
            {
                using (var icon = System.Drawing.Icon.ExtractAssociatedIcon(path))
                {
                    if (icon != null)
                    {
                        int pixels = PixelSize(size);
                        var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(pixels, pixels));
                        source.Freeze();
                        result = source;
                    }
                }
            }
            catch (Exception)
            {
                result = null;
            }

            if (cacheable)
                cache[key] = result;
            return result;
        }
    }
}
