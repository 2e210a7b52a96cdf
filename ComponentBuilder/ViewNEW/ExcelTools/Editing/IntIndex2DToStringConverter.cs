using SIMULTAN.Util;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing
{
    /// <summary>
    /// Converts an <see cref="IntIndex2D"/> (X = column, Y = row) into the text "X; Y" and back. Texts that do not consist
    /// of two integers separated by ';' or ',' are not taken (the binding keeps the old value)
    /// </summary>
    [ValueConversion(typeof(IntIndex2D), typeof(string))]
    public class IntIndex2DToStringConverter : IValueConverter
    {
        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is IntIndex2D index)
                return string.Format(CultureInfo.InvariantCulture, "{0}; {1}", index.X, index.Y);
            return string.Empty;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var parts = (value as string ?? string.Empty).Split(new char[] { ';', ',' });
            if (parts.Length == 2 &&
                int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int x) &&
                int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int y))
                return new IntIndex2D(x, y);
            return DependencyProperty.UnsetValue;
        }
    }
}
