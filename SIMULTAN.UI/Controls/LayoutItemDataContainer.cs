using System.Windows.Controls;

namespace SIMULTAN.UI.Controls
{
    /// <summary>
    /// The content of a document or tool pane in the docking area: shows the view model in <see cref="Data"/>
    /// (through the data templates of the view model types) and has it as data context
    /// </summary>
    public class LayoutItemDataContainer : ContentControl
    {
        /// <summary>
        /// The view model shown in the pane
        /// </summary>
        public object Data { get; }

        public LayoutItemDataContainer(object data)
        {
            this.Data = data;
            this.DataContext = data;
            this.Content = data;
        }
    }
}
