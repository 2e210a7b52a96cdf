using ParameterStructure.Component;
using ParameterStructure.Geometry;
using SIMULTAN.UI.Controls.TypeEditors;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing
{
    /// <summary>
    /// Converts the value of an InfoFlow filter (<see cref="InfoFlowEditValue"/>) or a geometry state filter
    /// (<see cref="GeometryRelationAndNetworkState"/>) into the enum value a combo box chooses, and back
    /// </summary>
    public class FilterEnumValueConverter : IValueConverter
    {
        /// <summary>
        /// The InfoFlow values to choose from, each once
        /// </summary>
        public static object[] InfoFlows { get; } = Enum.GetValues(typeof(InfoFlow)).Cast<object>().Distinct().ToArray();

        /// <summary>
        /// The geometry relation types to choose from
        /// </summary>
        public static Array GeometryRelationTypes { get; } = Enum.GetValues(typeof(GeometryRelationType));

        /// <inheritdoc/>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is InfoFlowEditValue flow ? (object)flow.Value : ((GeometryRelationAndNetworkState)value).GeometryState.Type;
        }

        /// <inheritdoc/>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is InfoFlow flow)
                return new InfoFlowEditValue(flow);
            return new GeometryRelationAndNetworkState(new GeometryRelationState((GeometryRelationType)value, false), false);
        }
    }
}
