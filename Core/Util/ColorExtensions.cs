using System.Windows.Media;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Conversions between colors and their 0xAARRGGBB values
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// The color of a 0xAARRGGBB value
        /// </summary>
        public static Color ArgbToColor(this uint argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }

        /// <summary>
        /// The color as 0xAARRGGBB value
        /// </summary>
        public static uint ToArgb(this Color color)
        {
            return ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
        }
    }
}
