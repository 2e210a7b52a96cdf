using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace SIMULTAN.UI.Controls.PropertyEditor
{
    /// <summary>
    /// Converts the commands of the items of a property group into one command for the whole group
    /// </summary>
    public interface ICommandConverter
    {
        /// <summary>
        /// Creates the command of the group
        /// </summary>
        /// <param name="commands">The command of each item in the group (same order as <see cref="PropertyItemsGroup.Items"/>)</param>
        /// <returns>The command that is shown for the group</returns>
        ICommand Convert(PropertyItemsGroup group, IEnumerable<ICommand> commands, IServicesProvider servicesProvider);
    }

    /// <summary>
    /// A group of objects whose properties are shown together in the property editor.
    /// When the group holds several objects, the properties all of them have are shown once and edit all objects.
    /// </summary>
    public class PropertyItemsGroup : IDisposable
    {
        /// <summary>
        /// The header of the group
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Identifies the kind of group (e.g. to find out who has filled the property editor)
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// The objects of the group. Objects that implement <see cref="System.ComponentModel.ICustomTypeDescriptor"/>
        /// (e.g. <see cref="PropertyEditorTypeDescriptor{T}"/>) decide themselves which properties they show.
        /// </summary>
        public IReadOnlyList<object> Items { get; }

        /// <param name="key">Identifies the kind of group</param>
        /// <param name="items">The objects of the group</param>
        public PropertyItemsGroup(string name, string key, IEnumerable<object> items)
        {
            this.Name = name;
            this.Key = key;
            this.Items = items == null ? new List<object>() : items.ToList();
        }

        /// <summary>
        /// Disposes all items of the group that are <see cref="IDisposable"/>
        /// </summary>
        public void Dispose()
        {
            foreach (var item in this.Items.OfType<IDisposable>())
                item.Dispose();
        }
    }
}
