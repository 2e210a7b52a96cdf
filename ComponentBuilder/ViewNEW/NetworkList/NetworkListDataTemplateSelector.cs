/*
 * Picks a WPF data template for network list items by matching the item's exact runtime type
 * against each template's DataType. It prefers the read-only templates when the owning list is
 * read-only and otherwise falls back to the normal ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.NetworkList
{
    public class NetworkListDataTemplateSelector : DataTemplateSelector
    {
        public List<DataTemplate> Templates { get; set; } = new List<DataTemplate>();
        public List<DataTemplate> ReadOnlyTemplates { get; set; } = new List<DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is BaseNetworkListVM vm)
            {
                var itemType = item.GetType();

                if (vm.NetworkListVM.IsReadOnlyList)
                {
                    var res = this.ReadOnlyTemplates.FirstOrDefault(x => (Type)x.DataType == itemType);
                    if (res != null) return res;
                }

                // Returns null when no template matches; a subclass is not matched by a template
                // declared for its base type.
                return this.Templates.FirstOrDefault(x => (Type)x.DataType == itemType);
            }
            throw new ArgumentException("Only items derived from BaseNetworkListVM are supported");
        }
    }
}
