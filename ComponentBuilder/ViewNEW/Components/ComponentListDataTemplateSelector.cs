/*
 * Chooses a template for each tree item from two lists set by the view: items of read-only
 * component lists first try ReadOnlyTemplates, and every item falls back to Templates.
 */
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.Parameters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Components
{
    public class ComponentListDataTemplateSelector : DataTemplateSelector
    {
        public List<DataTemplate> Templates { get; set; } = new List<DataTemplate>();
        public List<DataTemplate> ReadOnlyTemplates { get; set; } = new List<DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var vm = item as BaseComponentListVM;
            if (vm == null) throw new ArgumentException("Only items derived from BaseComponentListVM are supported");

            var itemType = item.GetType();

            if (vm.ComponentListVM.IsReadOnlyList)
            {
                // Matching is exact runtime type equality, so a template declared for a base class
                // never applies to derived items.
                var readonlyTemplate = ReadOnlyTemplates.FirstOrDefault(x => (Type)x.DataType == itemType);
                if (readonlyTemplate != null) return readonlyTemplate;
            }
            {
                // Reached for editable lists and for read-only lists without a match; returns null
                // when no template matches.
                return Templates.FirstOrDefault(x => (Type)x.DataType == itemType);
            }
        }
    }
}
