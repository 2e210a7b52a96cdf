namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// The view model used for <see langword="int"/> filtering
    /// </summary>
    public class IntegerFilterTargetVM : BaseFilterTargetVM
    {
        /// <summary>
        /// Gets or sets the filter value
        /// </summary>
        public int Filter
        {
            get
            {
                // Unboxing cast: a boxed long stored here would throw.
                return (int)this.FilterObject;
            }
            set
            {
                // Stored as a boxed int so the getter can unbox it.
                this.FilterObject = value;
                NotifyPropertyChanged(nameof(Filter));
            }
        }
        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="filters">The filter value list</param>
        /// <param name="index">The index of the filter value</param>
        public IntegerFilterTargetVM(System.Collections.ObjectModel.ObservableCollection<(string, object)> filters, int index) : base(filters, index)
        {
        }
    }
}
