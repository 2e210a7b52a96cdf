namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// The view model used for <see langword="string"/> filtering
    /// </summary>
    public class StringFilterTargetVM : BaseFilterTargetVM
    {
        /// <summary>
        /// Gets or sets the filter value
        /// </summary>
        public string Filter
        {
            get
            {
                // Cast throws if the stored value is not a string.
                return (string)this.FilterObject;
            }
            set
            {
                this.FilterObject = value;
                NotifyPropertyChanged(nameof(Filter));
            }
        }
        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="filters">The filter value list</param>
        /// <param name="index">The index of the filter value</param>
        public StringFilterTargetVM(System.Collections.ObjectModel.ObservableCollection<(string, object)> filters, int index) : base(filters, index)
        {
        }
    }
}
