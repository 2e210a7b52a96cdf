using GeometryViewer.Model;
using System;

namespace SIMULTAN.UI.Controls.PropertyEditor
{
    /// <summary>
    /// The order of the properties in the property editor
    /// </summary>
    public enum PropertyEditorSortMode
    {
        /// <summary>
        /// Sorted by the keys of the <see cref="LogicalSortKeyAttribute"/> (logical order)
        /// </summary>
        Key,
        /// <summary>
        /// Sorted by the display names of the properties
        /// </summary>
        Alphabetic,
    }

    /// <summary>
    /// Gives the logical position of a property in the property editor: the properties are ordered by the category key
    /// and, inside the category, by the property key (ordinal string comparison).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class LogicalSortKeyAttribute : Attribute
    {
        /// <summary>
        /// The key of the group of properties
        /// </summary>
        public string CategoryKey { get; }
        /// <summary>
        /// The key of the property inside its group
        /// </summary>
        public string PropertyKey { get; }

        public LogicalSortKeyAttribute(string categoryKey, string propertyKey)
        {
            this.CategoryKey = categoryKey;
            this.PropertyKey = propertyKey;
        }
    }

    /// <summary>
    /// Names the data template that edits the property in the property editor
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class EditorTemplateAttribute : Attribute
    {
        /// <summary>
        /// The resource key of the <see cref="System.Windows.DataTemplate"/>
        /// </summary>
        public string TemplateKey { get; }

        /// <summary>
        /// Pack URI of the resource dictionary that holds the template. When null, the template is searched
        /// in the resources of the property editor and the application.
        /// </summary>
        public string ResourcePath { get; set; }

        /// <param name="templateKey">The resource key of the data template</param>
        public EditorTemplateAttribute(string templateKey)
        {
            this.TemplateKey = templateKey;
        }
    }

    /// <summary>
    /// Tells whether the entry of a property is expanded when the property editor shows it
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class IsExpandedAttribute : Attribute
    {
        /// <summary>
        /// Expanded in the property editor pane
        /// </summary>
        public bool ForSummaryView { get; }
        /// <summary>
        /// Expanded in property dialogs
        /// </summary>
        public bool ForDialog { get; }
        /// <summary>
        /// When true, the editor is shown without the category header, expanded
        /// </summary>
        public bool NoCategoryIsExpanded { get; }

        public IsExpandedAttribute(bool forSummaryView, bool forDialog = false, bool noCategoryIsExpanded = false)
        {
            this.ForSummaryView = forSummaryView;
            this.ForDialog = forDialog;
            this.NoCategoryIsExpanded = noCategoryIsExpanded;
        }
    }

    /// <summary>
    /// Marks a property that is only shown while a debugger is attached
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DebugInfoAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a property that can only be changed when the geometry model grants the given permission
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class RequiresGeometryPermissionAttribute : Attribute
    {
        /// <summary>
        /// The permission that is needed to change the property
        /// </summary>
        public GeometryOperationPermissions Permission { get; }

        public RequiresGeometryPermissionAttribute(GeometryOperationPermissions permission)
        {
            this.Permission = permission;
        }
    }

    /// <summary>
    /// Names the <see cref="ICommandConverter"/> that merges the commands of a command property when several
    /// items are shown in one property group
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class CommandConverterAttribute : Attribute
    {
        /// <summary>
        /// The type of the converter. Has to implement <see cref="ICommandConverter"/> and have a parameterless constructor.
        /// </summary>
        public Type ConverterType { get; }

        public CommandConverterAttribute(Type converterType)
        {
            if (converterType == null)
                throw new ArgumentNullException(nameof(converterType));
            if (!typeof(ICommandConverter).IsAssignableFrom(converterType))
                throw new ArgumentException("The converter has to implement " + nameof(ICommandConverter));
            this.ConverterType = converterType;
        }
    }
}
