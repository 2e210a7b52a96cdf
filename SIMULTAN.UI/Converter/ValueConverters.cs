using ParameterStructure.Component;
using ParameterStructure.Referencing;
using ParameterStructure.Values;
using SIMULTAN.UI.Controls.TypeEditors;
using System;
using System.Globalization;
using System.Windows.Data;

namespace SIMULTAN.UI.Converter
{
    /// <summary>
    /// Converts a <see cref="MultiValueType"/> into a text for the user
    /// </summary>
    [ValueConversion(typeof(MultiValueType), typeof(string))]
    public class MultiValueTypeToDescriptionConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is MultiValueType type)
            {
                switch (type)
                {
                    case MultiValueType.TABLE:
                        return "Table";
                    case MultiValueType.FUNCTION:
                        return "Function Field";
                    case MultiValueType.BIGTABLE:
                        return "Big Table";
                    case MultiValueType.VALUE:
                        return "Value";
                }
            }
            return value?.ToString() ?? string.Empty;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Converts a <see cref="Slot"/> into a text for the user: the base of the slot, followed by the extension when there is one
    /// </summary>
    [ValueConversion(typeof(Slot), typeof(string))]
    public class SlotWithExtensionToStringConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Slot slot)
            {
                if (string.IsNullOrEmpty(slot.SlotExtension))
                    return slot.SlotBase;
                return string.Format("{0} {1}", slot.SlotBase, slot.SlotExtension);
            }
            return value?.ToString() ?? string.Empty;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Converts an <see cref="InfoFlowEditValue"/> into its <see cref="InfoFlow"/> for a combo box of its AllowedValues, and back
    /// </summary>
    [ValueConversion(typeof(InfoFlowEditValue), typeof(InfoFlow))]
    public class InfoFlowEditValueConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as InfoFlowEditValue)?.Value;
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is InfoFlow flow ? new InfoFlowEditValue(flow) : null;
        }
    }
}
