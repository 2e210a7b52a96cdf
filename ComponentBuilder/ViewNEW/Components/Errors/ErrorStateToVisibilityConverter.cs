using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ComponentBuilder.ViewNEW.Components.Errors
{
    /// <summary>
    /// Hides the error indicator only for None; any other value, including null or a non-state
    /// value, stays visible.
    /// </summary>
    public class ErrorStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ComponentListItemState state)
            {
                if (state == ComponentListItemState.None)
                    return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way conversion only; binding this converter two-way throws.
            throw new NotImplementedException();
        }
    }
}
