using ComponentBuilder.Properties;
using EXCELImportExport;
using SIMULTAN.Util.Localize;
using System;
using System.Linq;
using System.Text;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing
{
    /// <summary>
    /// Represents a property available for mapping to/from excel
    /// </summary>
    public class ExcelMappingSourceProperty
    {
        /// <summary>
        /// The name of the property
        /// </summary>
        public string PropertyName { get; }
        /// <summary>
        /// The localization key used to get the property name for the current locale
        /// </summary>
        public string LocalizationKey { get; }
        /// <summary>
        /// The type of the property
        /// </summary>
        public Type PropertyType { get; }
        /// <summary>
        /// The filter key associated with the property
        /// </summary>
        public string FilterKey { get; }

        /// <summary>
        /// The text to display in the viewmodel
        /// </summary>
        public string DisplayText => 
            string.Format(SIMULTAN.Lang.CM_EXCELEDIT_PROPERTYFORMAT,
                LocalizationProvider.Instance.GetResource(this.LocalizationKey) as string,
                SIMULTAN.UI.Converter.TypeToDisplayStringConverter.Convert(this.PropertyType));
        /// <summary>
        /// Whether the property can be used in pattern or range filters
        /// </summary>
        public bool IsFilterable { get; }
        /// <summary>
        /// Whether the property can be used for value or value range mappings
        /// </summary>
        public bool IsPropertyable { get; }

        /// <summary>
        /// All values are stored as given, with no checks; null keys or types pass through to
        /// DisplayText.
        /// </summary>
        public ExcelMappingSourceProperty(
            string propertyName, string localizationKey, 
            Type type, string filterKey, 
            bool isFilterable, bool isPropertyable)
        {
            // IsFilterable and IsPropertyable are independent flags, so one property can serve
            // filters, mappings, both or neither.
            this.PropertyName = propertyName;
            this.LocalizationKey = localizationKey;
            this.PropertyType = type;
            this.FilterKey = filterKey;
            this.IsFilterable = isFilterable;
            this.IsPropertyable = isPropertyable;
        }
    }
}
