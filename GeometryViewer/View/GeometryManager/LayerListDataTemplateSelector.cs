namespace GeometryViewer.View.GeometryManager
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Picks the template whose DataType equals the item's exact runtime type; subclasses match
    /// nothing and get null.
    /// </summary>
    internal class LayerListDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            return this.Templates.FirstOrDefault(x => x.DataType == item.GetType());
        }

        /// <summary>
        /// Gets or sets a List of available templates
        /// </summary>
        public List<DataTemplate> Templates { get; set; } = new List<DataTemplate>();
    }
}
