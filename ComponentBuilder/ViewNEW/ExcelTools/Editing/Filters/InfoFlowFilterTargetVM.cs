using SIMULTAN.UI.Controls.TypeEditors;
using ParameterStructure.Component;
using System.Collections.ObjectModel;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// The view model used for <see cref="InfoFlow"/> filtering
    /// </summary>
    public class InfoFlowFilterTargetVM : BaseFilterTargetVM
    {
        /// <summary>
        /// Gets or sets the filter value
        /// </summary>
        public InfoFlowEditValue Filter
        {
            get
            {
                // Wraps the stored enum for the editor control. The cast throws if the stored
                // value is not an InfoFlow.
                return new InfoFlowEditValue((InfoFlow)this.FilterObject);
            }
            set
            {
                // Only the enum is stored back, not the wrapper.
                this.FilterObject = value.Value;
                NotifyPropertyChanged(nameof(Filter));
            }
        }
        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="filters">The filter value list</param>
        /// <param name="index">The index of the filter value</param>
        public InfoFlowFilterTargetVM(System.Collections.ObjectModel.ObservableCollection<(string, object)> filters, int index) : base(filters, index)
        {
        }
    }
}
