/*
 * Two-way binding converter for a single latitude or longitude value, which accepts either a plain
 * decimal number or degrees, minutes and seconds text.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace GeometryViewer.View.GeoReferences
{
    public class LatLongConverter : IValueConverter
    {
        /// <summary>
        /// Values pass through to the view unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strValue = value.ToString();
            double res = 0;
            // A plain number is tried first, using the invariant culture, so the decimal separator
            // is always a dot.
            if (double.TryParse(strValue, System.Globalization.NumberStyles.Float, CultureInfo.InvariantCulture, out res))
            {
                return res;
            }
            else
            {
                // Otherwise the text must look like 48° 12' 30" N. That example gives 48 + 12/60 +
                // 30/3600 ≈ 48.2083; S or W makes it negative. Text that matches neither form
                // yields 0.
                Regex regex = new Regex("^\\d{1,3}° \\d{1,2}' \\d{1,2}(\\.\\d{1,6})?\" [NESW]$");
                if (regex.IsMatch(strValue))
                {
                    var splitted = strValue.Split(' ');
                    var deg = double.Parse(splitted[0].TrimEnd('°'), CultureInfo.InvariantCulture);
                    var mins = double.Parse(splitted[1].TrimEnd('\''), CultureInfo.InvariantCulture);
                    var secs = double.Parse(splitted[2].TrimEnd('"'), CultureInfo.InvariantCulture);
                    var dir = splitted[3];
                    res = (deg + (mins / 60) + (secs / 3600)) * (dir == "N" || dir == "E" ? 1 : -1);
                }
                return res;
            }
        }
    }
}
