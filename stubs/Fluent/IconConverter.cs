// Stand-in for the outside ribbon library Fluent: turns the Icon/LargeIcon values of ribbon controls into something
// that can be drawn.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Fluent
{
    /// <summary>
    /// Converts an icon value (ImageSource, image path or URI, visual) into a visual. As multi converter it takes
    /// (Size, Icon, LargeIcon) and picks the large icon for <see cref="RibbonControlSize.Large"/>, the small one
    /// otherwise, each falling back to the other. With the parameter "Visibility" it returns whether there is an icon.
    /// </summary>
    public class IconConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>Converts one icon value</summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Result(Normalize(value), parameter);
        }

        /// <summary>Converts (Size, Icon, LargeIcon)</summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            RibbonControlSize size = values.Length > 0 && values[0] is RibbonControlSize s ? s : RibbonControlSize.Large;
            object icon = values.Length > 1 ? Normalize(values[1]) : null;
            object largeIcon = values.Length > 2 ? Normalize(values[2]) : null;

            object chosen = size == RibbonControlSize.Large ? (largeIcon ?? icon) : (icon ?? largeIcon);
            return Result(chosen, parameter);
        }

        private static object Normalize(object value)
        {
            return value == DependencyProperty.UnsetValue ? null : value;
        }

        private static object Result(object icon, object parameter)
        {
            if ("Visibility".Equals(parameter))
                return icon == null ? Visibility.Collapsed : Visibility.Visible;
            return ToVisual(icon);
        }

        /// <summary>
        /// Turns an icon value into something a ContentPresenter can show: images for image sources and paths,
        /// everything else as it is.
        /// </summary>
        public static object ToVisual(object icon)
        {
            if (icon is ImageSource source)
                return new Image { Source = source, Stretch = Stretch.Uniform };

            Uri uri = icon as Uri;
            if (icon is string path && !string.IsNullOrWhiteSpace(path))
            {
                // Paths relative to the application become pack URIs
                if (!Uri.TryCreate(path, UriKind.Absolute, out uri))
                    uri = new Uri("pack://application:,,," + (path.StartsWith("/") ? "" : "/") + path, UriKind.Absolute);
            }
            if (uri != null)
            {
                try
                {
                    return new Image { Source = new BitmapImage(uri), Stretch = Stretch.Uniform };
                }
                catch (Exception)
                {
                    return null;
                }
            }

            return icon;
        }

        /// <summary>Not supported</summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>Not supported</summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
