using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing
{
    /// <summary>
    /// Provides <see cref="DataTemplate"/>s for <see cref="Filter"/> objects
    /// Maps the type of the filter to the template by evaluating the DataType Property
    /// <para>
    /// The evaluation is done in the same order as the <see cref="Templates"/> list
    /// </para>
    /// </summary>
    public class FilterDataTemplateProvider : DataTemplateSelector
    {
        /// <summary>
        /// Order matters, because the first match is chosen.
        /// </summary>
        public List<DataTemplate> Templates { get; } = new List<DataTemplate>();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The first template whose DataType exactly equals the runtime type wins; a template
            // for a base class never matches a derived item, and null comes back when nothing
            // matches. A null item throws here.
            return Templates.FirstOrDefault(x => (Type)x.DataType == item.GetType());
        }
    }
}
