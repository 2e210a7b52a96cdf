using SIMULTAN.UI.Controls.TypeEditors;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SIMULTAN.UI.Controls.PropertyEditor
{
    /// <summary>
    /// The entries of one <see cref="PropertyItemsGroup"/> as shown by the <see cref="PropertyEditorControl"/>
    /// </summary>
    public class PropertyGroupView
    {
        public PropertyItemsGroup Group { get; }
        /// <summary>
        /// The header of the group
        /// </summary>
        public string Name => this.Group.Name;
        /// <summary>
        /// The shown properties of the group
        /// </summary>
        public IReadOnlyList<PropertyEntry> Entries { get; }

        public PropertyGroupView(PropertyItemsGroup group, IReadOnlyList<PropertyEntry> entries)
        {
            this.Group = group;
            this.Entries = entries;
        }
    }

    /// <summary>
    /// Shows and edits the properties of the objects in <see cref="PropertyItemsGroup"/>s. Each property gets the editor
    /// named by its <see cref="EditorTemplateAttribute"/> or, without one, a default editor for its type.
    /// The data context of an editor template is the <see cref="PropertyEntry"/> (bind to Value to edit the property).
    /// </summary>
    public class PropertyEditorControl : Control
    {
        static PropertyEditorControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyEditorControl), new FrameworkPropertyMetadata(typeof(PropertyEditorControl)));
        }

        /// <summary>
        /// The groups to show
        /// </summary>
        public IEnumerable<PropertyItemsGroup> Groups
        {
            get { return (IEnumerable<PropertyItemsGroup>)GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }
        public static readonly DependencyProperty GroupsProperty =
            DependencyProperty.Register(nameof(Groups), typeof(IEnumerable<PropertyItemsGroup>), typeof(PropertyEditorControl),
                new PropertyMetadata(null, (d, e) => ((PropertyEditorControl)d).Rebuild()));

        /// <summary>
        /// The order of the properties
        /// </summary>
        public PropertyEditorSortMode SortMode
        {
            get { return (PropertyEditorSortMode)GetValue(SortModeProperty); }
            set { SetValue(SortModeProperty, value); }
        }
        public static readonly DependencyProperty SortModeProperty =
            DependencyProperty.Register(nameof(SortMode), typeof(PropertyEditorSortMode), typeof(PropertyEditorControl),
                new FrameworkPropertyMetadata(PropertyEditorSortMode.Key, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((PropertyEditorControl)d).Rebuild()));

        /// <summary>
        /// The services provider handed to <see cref="ICommandConverter"/>s
        /// </summary>
        public IServicesProvider ServicesProvider
        {
            get { return (IServicesProvider)GetValue(ServicesProviderProperty); }
            set { SetValue(ServicesProviderProperty, value); }
        }
        public static readonly DependencyProperty ServicesProviderProperty =
            DependencyProperty.Register(nameof(ServicesProvider), typeof(IServicesProvider), typeof(PropertyEditorControl), new PropertyMetadata(null));

        /// <summary>
        /// The shown groups with their entries
        /// </summary>
        public ObservableCollection<PropertyGroupView> GroupViews { get; } = new ObservableCollection<PropertyGroupView>();

        public PropertyEditorControl()
        {
            this.Unloaded += (s, e) => this.ClearViews();
            this.Loaded += (s, e) => { if (this.GroupViews.Count == 0) this.Rebuild(); };
        }

        private void ClearViews()
        {
            foreach (var view in this.GroupViews)
                foreach (var entry in view.Entries)
                    entry.Dispose();
            this.GroupViews.Clear();
        }

        private void Rebuild()
        {
            this.ClearViews();
            var groups = this.Groups;
            if (groups == null)
                return;

            foreach (var group in groups)
                this.GroupViews.Add(new PropertyGroupView(group, PropertyEntry.Create(group, this.SortMode, this.ServicesProvider)));
        }
    }

    /// <summary>
    /// Selects the editor of a <see cref="PropertyEntry"/>: the template of its <see cref="EditorTemplateAttribute"/>, or
    /// the default template for its type (resource keys PropertyEditor_ReadOnly, PropertyEditor_Bool, PropertyEditor_Enum,
    /// PropertyEditor_Command, PropertyEditor_Text, PropertyEditor_InfoFlowEditValue).
    /// </summary>
    public class PropertyEditorTemplateSelector : DataTemplateSelector
    {
        private static Dictionary<string, ResourceDictionary> dictionaries = new Dictionary<string, ResourceDictionary>();

        /// <inheritdoc />
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var entry = item as PropertyEntry;
            var element = container as FrameworkElement;
            if (entry == null || element == null)
                return null;

            if (entry.EditorTemplate != null)
            {
                var template = FindTemplate(entry.EditorTemplate, element);
                if (template != null)
                    return template;
            }

            return element.TryFindResource(DefaultTemplateKey(entry.PropertyType, entry.IsReadOnly)) as DataTemplate;
        }

        /// <summary>
        /// Returns the resource key of the default editor for a property
        /// </summary>
        /// <param name="isReadOnly">Whether the property is read-only</param>
        public static string DefaultTemplateKey(Type propertyType, bool isReadOnly)
        {
            if (typeof(ICommand).IsAssignableFrom(propertyType))
                return "PropertyEditor_Command";
            if (isReadOnly)
                return "PropertyEditor_ReadOnly";
            if (propertyType == typeof(bool) || propertyType == typeof(bool?))
                return "PropertyEditor_Bool";
            if (propertyType.IsEnum)
                return "PropertyEditor_Enum";
            if (propertyType == typeof(InfoFlowEditValue))
                return "PropertyEditor_InfoFlowEditValue";
            // Text is converted to the property's type by PropertyEntry.Value (e.g. numbers, colours)
            if (propertyType == typeof(string) || TypeDescriptor.GetConverter(propertyType).CanConvertFrom(typeof(string)))
                return "PropertyEditor_Text";
            return "PropertyEditor_ReadOnly";
        }

        private static DataTemplate FindTemplate(EditorTemplateAttribute attribute, FrameworkElement element)
        {
            if (attribute.ResourcePath != null)
            {
                if (!dictionaries.TryGetValue(attribute.ResourcePath, out var dictionary))
                {
                    dictionary = new ResourceDictionary() { Source = new Uri(attribute.ResourcePath, UriKind.RelativeOrAbsolute) };
                    dictionaries.Add(attribute.ResourcePath, dictionary);
                }
                if (dictionary.Contains(attribute.TemplateKey))
                    return dictionary[attribute.TemplateKey] as DataTemplate;
            }
            return element.TryFindResource(attribute.TemplateKey) as DataTemplate;
        }
    }
}
