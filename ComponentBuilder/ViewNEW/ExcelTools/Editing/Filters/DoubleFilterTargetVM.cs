namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// The view model used for <see langword="double"/> filtering
    /// </summary>
    public class DoubleFilterTargetVM : BaseFilterTargetVM
    {
        /// <summary>
        /// Gets or sets the filter value
        /// </summary>
        public double Filter
        {
            get
            {
                // Unboxing cast: throws if the stored value is not a boxed double, for example a
                // boxed int.
                return (double)this.FilterObject;
            }
            set
            {
                // Assigned as a double, so the value stays unboxable by the getter.
                this.FilterObject = value;
                NotifyPropertyChanged(nameof(Filter));
            }
        }
        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="filters">The filter value list</param>
        /// <param name="index">The index of the filter value</param>
        public DoubleFilterTargetVM(System.Collections.ObjectModel.ObservableCollection<(string, object)> filters, int index) : base(filters, index)
        {
        }
    }
}
