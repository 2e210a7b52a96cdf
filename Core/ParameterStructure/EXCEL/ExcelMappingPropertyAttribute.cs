using System;

namespace ParameterStructure.EXCEL
{
    /// <summary>
    /// Marks a property of a component, parameter or geometric relationship as available to Excel mapping rules:
    /// it can be written to a sheet and, when <see cref="IsFilterable"/>, be used in the patterns of a rule.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ExcelMappingPropertyAttribute : Attribute
    {
        /// <summary>
        /// Key of the localized display name of the property
        /// </summary>
        public string LocalizationKey { get; }

        /// <summary>
        /// The type under which the property is shown and filtered. Null means the declared type of the property.
        /// </summary>
        public Type PropertyType { get; }

        /// <summary>
        /// A key for properties that need a special filter (for example "Slot"), null for none
        /// </summary>
        public string FilterKey { get; set; }

        /// <summary>
        /// Whether the property can be used in the patterns of a rule
        /// </summary>
        public bool IsFilterable { get; set; } = true;

        /// <summary>
        /// Creates a new attribute
        /// </summary>
        /// <param name="localizationKey">Key of the localized display name</param>
        /// <param name="propertyType">The type under which the property is shown, null for the declared type</param>
        public ExcelMappingPropertyAttribute(string localizationKey, Type propertyType = null)
        {
            this.LocalizationKey = localizationKey;
            this.PropertyType = propertyType;
        }
    }
}
