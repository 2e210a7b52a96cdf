using SIMULTAN.UI.Services;
using SIMULTAN.Util.ElevationProvider;
using SitePlanner.Viewport;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace SitePlanner.PropertyEditor
{
    /// <summary>
    /// Converts a <see cref="GeoMapPropertyVM"/> into the bulk elevation providers that can be chosen for its map
    /// (those of the <see cref="IElevationProviderService"/>); used by the elevation provider editor template
    /// </summary>
    public class ElevationProvidersConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var service = (value as GeoMapPropertyVM)?.ServiceProvider?.GetService<IElevationProviderService>();
            if (service == null || service.BulkElevationProviders == null)
                return new object[0];
            return service.BulkElevationProviders.ToList();
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Converts an elevation provider into the name shown to the user
    /// </summary>
    public class ElevationProviderNameConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IBulkElevationProvider)?.GetDisplayName() ?? string.Empty;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
