using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SitePlanner.GeoReferenceMap
{
    /// <summary>
    /// Places a geo reference marker on the map image: converts the normalized image position (values[0], a
    /// <see cref="Point"/>) and the image extent along one axis (values[1]) into the canvas coordinate of the marker's
    /// top left corner. The parameter "X" or "Y" picks the axis; the marker (12 units) is centered on the position.
    /// </summary>
    public class ImagePositionConverter : IMultiValueConverter
    {
        private const double MarkerRadius = 6;

        /// <inheritdoc />
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || !(values[0] is Point position) || !(values[1] is double extent))
                return 0.0;

            double normalized = "Y".Equals(parameter) ? position.Y : position.X;
            return normalized * extent - MarkerRadius;
        }

        /// <inheritdoc />
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
