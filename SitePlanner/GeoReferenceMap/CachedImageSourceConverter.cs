/*
 * Converts a bound FileInfo into a BitmapImage for WPF display. Loading completes at EndInit and
 * skips WPF's image cache, so a file rewritten on disk shows its new content and is not kept open
 * afterwards. A null value or a failed load yields DependencyProperty.UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace SitePlanner.GeoReferenceMap
{
    public class CachedImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var image = new System.Windows.Media.Imaging.BitmapImage();

            if (value == null)
                return DependencyProperty.UnsetValue;

            System.IO.FileInfo fileInfo = (System.IO.FileInfo)value;

            try
            {
                image.BeginInit();
                image.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                image.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache;
                image.UriSource = new Uri(fileInfo.FullName, UriKind.Absolute);
                image.EndInit();
            }
            catch
            {
                // A missing or unreadable file lands here, so the binding falls back to its
                // FallbackValue.
                return DependencyProperty.UnsetValue;
            }

            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way only.
            throw new NotSupportedException();
        }
    }
}
