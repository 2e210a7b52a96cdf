using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace SIMULTAN.UI.Controls.PropertyEditor
{
    /// <summary>
    /// One property shown in the property editor. When the group holds several objects, the entry reads and writes
    /// the property of all of them: the value is shown when all objects have the same value.
    /// </summary>
    public class PropertyEntry : INotifyPropertyChanged, IDisposable
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The group the entry belongs to
        /// </summary>
        public PropertyItemsGroup Group { get; }
        /// <summary>
        /// The name of the property
        /// </summary>
        public string Name { get; }
        /// <summary>
        /// The name shown to the user
        /// </summary>
        public string DisplayName { get; }
        /// <summary>
        /// The description of the property, or null
        /// </summary>
        public string Description { get; }
        /// <summary>
        /// The type of the property
        /// </summary>
        public Type PropertyType { get; }
        /// <summary>
        /// True when the property cannot be changed for at least one of the objects
        /// </summary>
        public bool IsReadOnly { get; }
        /// <summary>
        /// The attributes of the property (taken from the first object)
        /// </summary>
        public AttributeCollection Attributes { get; }
        /// <summary>
        /// The editor template named for the property, or null
        /// </summary>
        public EditorTemplateAttribute EditorTemplate { get; }

        private List<(object item, PropertyDescriptor descriptor)> targets;
        private ICommand mergedCommand = null;
        private IServicesProvider servicesProvider;

        private PropertyEntry(PropertyItemsGroup group, List<(object, PropertyDescriptor)> targets, IServicesProvider servicesProvider)
        {
            this.Group = group;
            this.targets = targets;
            this.servicesProvider = servicesProvider;

            var first = targets[0].Item2;
            this.Name = first.Name;
            this.DisplayName = Translate(string.IsNullOrEmpty(first.DisplayName) ? first.Name : first.DisplayName);
            this.Description = Translate(first.Description);
            this.PropertyType = first.PropertyType;
            this.IsReadOnly = targets.Any(x => x.Item2.IsReadOnly);
            this.Attributes = first.Attributes;
            this.EditorTemplate = first.Attributes[typeof(EditorTemplateAttribute)] as EditorTemplateAttribute;

            foreach (var target in targets)
            {
                if (target.Item1 is INotifyPropertyChanged npc)
                    npc.PropertyChanged += this.Item_PropertyChanged;
            }
        }

        /// <summary>
        /// Gets or sets the value of the property. Reading returns the common value of all objects, or null when the
        /// values differ. Writing sets the value of all objects.
        /// </summary>
        public object Value
        {
            get
            {
                if (typeof(ICommand).IsAssignableFrom(this.PropertyType) && this.targets.Count > 1)
                    return this.MergedCommand;

                object result = this.targets[0].descriptor.GetValue(this.targets[0].item);
                for (int i = 1; i < this.targets.Count; i++)
                {
                    if (!object.Equals(result, this.targets[i].descriptor.GetValue(this.targets[i].item)))
                        return null;
                }
                return result;
            }
            set
            {
                if (this.IsReadOnly)
                    return;
                // Text editors hand over text (the binding sees Value as object), in the format the binding shows values in
                if (value is string text && !this.PropertyType.IsInstanceOfType(text))
                    value = TypeDescriptor.GetConverter(this.PropertyType).ConvertFromInvariantString(text);
                foreach (var target in this.targets)
                    target.descriptor.SetValue(target.item, value);
            }
        }

        /// <summary>
        /// The values of an enum property (for the default editor), or null for other types
        /// </summary>
        public Array EnumValues => this.PropertyType.IsEnum ? Enum.GetValues(this.PropertyType) : null;

        /// <summary>
        /// The values of all objects of the group
        /// </summary>
        public IEnumerable<object> Values => this.targets.Select(x => x.descriptor.GetValue(x.item));

        private ICommand MergedCommand
        {
            get
            {
                if (this.mergedCommand == null)
                {
                    var commands = this.targets.Select(x => x.descriptor.GetValue(x.item) as ICommand).ToList();
                    var converterAttribute = this.Attributes[typeof(CommandConverterAttribute)] as CommandConverterAttribute;
                    if (converterAttribute != null)
                    {
                        var converter = (ICommandConverter)Activator.CreateInstance(converterAttribute.ConverterType);
                        this.mergedCommand = converter.Convert(this.Group, commands, this.servicesProvider);
                    }
                    else
                    {
                        this.mergedCommand = new SIMULTAN.Util.LCommand(
                            x => commands.Where(c => c != null).ToList().ForEach(c => c.Execute(x)),
                            x => commands.All(c => c != null && c.CanExecute(x)));
                    }
                }
                return this.mergedCommand;
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == this.Name)
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Values)));
            }
        }

        /// <summary>
        /// Detaches the entry from the objects
        /// </summary>
        public void Dispose()
        {
            foreach (var target in this.targets)
            {
                if (target.item is INotifyPropertyChanged npc)
                    npc.PropertyChanged -= this.Item_PropertyChanged;
            }
        }

        /// <summary>
        /// Translates a text of the property attributes: texts that are keys of the localized strings
        /// (<see cref="SIMULTAN.Lang"/>) are replaced by the string, other texts are returned as they are
        /// </summary>
        /// <param name="text">The text or key</param>
        public static string Translate(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            try
            {
                return SIMULTAN.Lang.ResourceManager.GetString(text, System.Globalization.CultureInfo.CurrentUICulture) ?? text;
            }
            catch (System.Resources.MissingManifestResourceException)
            {
                return text;
            }
        }

        /// <summary>
        /// Returns true when a property is shown in the property editor: it has to be browsable, and properties marked
        /// with <see cref="DebugInfoAttribute"/> are only shown while a debugger is attached.
        /// </summary>
        /// <param name="descriptor">The property</param>
        /// <param name="debuggerAttached">Whether a debugger is attached</param>
        public static bool IsShown(PropertyDescriptor descriptor, bool debuggerAttached)
        {
            if (!descriptor.IsBrowsable)
                return false;
            if (descriptor.Attributes[typeof(DebugInfoAttribute)] != null && !debuggerAttached)
                return false;
            return true;
        }

        /// <summary>
        /// Creates the entries of a group: the shown properties that all objects of the group have (same name and type),
        /// in the order given by <paramref name="sortMode"/>
        /// </summary>
        /// <param name="sortMode">The order of the entries</param>
        /// <param name="servicesProvider">The services provider for command converters</param>
        public static List<PropertyEntry> Create(PropertyItemsGroup group, PropertyEditorSortMode sortMode, IServicesProvider servicesProvider)
        {
            var result = new List<PropertyEntry>();
            if (group.Items.Count == 0)
                return result;

            bool debugger = Debugger.IsAttached;
            var perItem = group.Items.Select(item => (item, TypeDescriptor.GetProperties(item).Cast<PropertyDescriptor>()
                .Where(x => IsShown(x, debugger)).GroupBy(x => x.Name).ToDictionary(x => x.Key, x => x.First()))).ToList();

            foreach (var prop in perItem[0].Item2.Values)
            {
                var targets = new List<(object, PropertyDescriptor)>();
                foreach (var (item, props) in perItem)
                {
                    if (props.TryGetValue(prop.Name, out var otherProp) && otherProp.PropertyType == prop.PropertyType)
                        targets.Add((item, otherProp));
                    else
                        break;
                }

                if (targets.Count == perItem.Count)
                    result.Add(new PropertyEntry(group, targets, servicesProvider));
            }

            result.Sort((x, y) => PropertySorting.Compare(x.targets[0].descriptor, y.targets[0].descriptor, sortMode));
            return result;
        }
    }

    /// <summary>
    /// The order of the properties in the property editor
    /// </summary>
    public static class PropertySorting
    {
        /// <summary>
        /// The key of properties without <see cref="LogicalSortKeyAttribute"/>; sorts them after all keyed properties
        /// </summary>
        public const string MissingKey = "\uffff";

        /// <summary>
        /// Compares two properties. <see cref="PropertyEditorSortMode.Key"/> orders by the category key, then the property
        /// key of the <see cref="LogicalSortKeyAttribute"/> (ordinal), then the display name. <see cref="PropertyEditorSortMode.Alphabetic"/>
        /// orders by the display name (ignoring case).
        /// </summary>
        /// <param name="x">The first property</param>
        /// <param name="y">The second property</param>
        /// <returns>Less than zero when x comes first, zero when equal, greater than zero when y comes first</returns>
        public static int Compare(PropertyDescriptor x, PropertyDescriptor y, PropertyEditorSortMode sortMode)
        {
            if (sortMode == PropertyEditorSortMode.Key)
            {
                var xKey = x.Attributes[typeof(LogicalSortKeyAttribute)] as LogicalSortKeyAttribute;
                var yKey = y.Attributes[typeof(LogicalSortKeyAttribute)] as LogicalSortKeyAttribute;
                int result = string.CompareOrdinal(xKey?.CategoryKey ?? MissingKey, yKey?.CategoryKey ?? MissingKey);
                if (result != 0)
                    return result;
                result = string.CompareOrdinal(xKey?.PropertyKey ?? MissingKey, yKey?.PropertyKey ?? MissingKey);
                if (result != 0)
                    return result;
            }
            return string.Compare(x.DisplayName, y.DisplayName, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
