/*
 * Converts an InstanceViewerGroupVM.GroupType to a localized description from the Lang resources,
 * for use in one-way bindings. Values of any other type convert to null.
 */
using SIMULTAN;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace ComponentBuilder.ViewNEW.Components.InstanceViewer
{
    public class InstanceViewTypeToDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is InstanceViewerGroupVM.GroupType v)
            {
                // Every GroupType member needs an entry in allValues. A member without one throws
                // ArgumentException instead of showing empty text.
                if (allValues.ContainsKey(v))
                    return allValues[v];
                else
                    throw new ArgumentException("No translation found, did you forget to add the enum to allValues?");
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported; converting back always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Built once and shared by all converter instances.
        /// </summary>
        private static readonly Dictionary<InstanceViewerGroupVM.GroupType, String> allValues = new Dictionary<InstanceViewerGroupVM.GroupType, string>()
        {
            { InstanceViewerGroupVM.GroupType.NoGeometry, Lang.CM_INSTANCEVWR_GROUPTYPE_INVALIDGEOM },
            { InstanceViewerGroupVM.GroupType.ValidGeometry, Lang.CM_INSTANCEVWR_GROUPTYPE_VALIDGEOM },
            { InstanceViewerGroupVM.GroupType.NoNetwork, Lang.CM_INSTANCEVWR_GROUPTYPE_NOALIDNW },
            { InstanceViewerGroupVM.GroupType.ValidNetwork, Lang.CM_INSTANCEVWR_GROUPTYPE_VALIDNW },
         };
    }
}
