/*
 * Two-way binding converter between a UTM coordinate and its text form: zone, hemisphere letter,
 * easting and northing, separated by single spaces.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace GeometryViewer.View.GeoReferences
{
    public class UTMConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var coord = (Algorithms.Geometric.GeoReferenceAlgorithms.UTMCoord)value;
            // The invariant format writes numbers with a dot, matching the parsing in ConvertBack;
            // for example, "33 N 500000 5300000".
            return FormattableString.Invariant($"{coord.Zone} {(coord.NorthernHemisphere ? "N" : "S")} {coord.Easting} {coord.Northing}");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var strValue = value.ToString();
            var result = new Algorithms.Geometric.GeoReferenceAlgorithms.UTMCoord();
            // Requires a one- or two-digit zone, N or S, and two non-negative numbers without
            // exponents. Any other text returns a newly constructed UTMCoord with no fields set.
            var regex = new Regex("^\\d{1,2} [NS] \\d+(\\.\\d+)? \\d+(\\.\\d+)?$");
            if (regex.IsMatch(strValue))
            {
                var parts = strValue.Split(' ');
                int zone = int.Parse(parts[0], CultureInfo.InvariantCulture);
                // The second part is the hemisphere letter, not a number.
                string northing = parts[1];
                double easting = double.Parse(parts[2], CultureInfo.InvariantCulture);
                double northing2 = double.Parse(parts[3], CultureInfo.InvariantCulture);

                result.Zone = zone;
                result.NorthernHemisphere = northing == "N";
                result.Easting = easting;
                result.Northing = northing2;
            }

            return result;
        }
    }
}
