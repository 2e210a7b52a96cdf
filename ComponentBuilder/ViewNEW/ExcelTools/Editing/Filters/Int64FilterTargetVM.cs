namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// The view model used for <see langword="long"/> filtering
    /// </summary>
    public class Int64FilterTargetVM : BaseFilterTargetVM
    {
        /// <summary>
        /// Gets or sets the filter value
        /// </summary>
        public int Filter
        {
            get
            {
                // The filter value may be stored boxed as int or as long, since the default value
                // for long properties is the boxed int 0. Any other type reads as 0.
                if (FilterObject is int intVal)
                {
                    return intVal;
                }
                else if (FilterObject is long longVal)
                {
                    // Narrowing cast: values outside the int range wrap, so 5000000000 reads back
                    // as 705032704.
                    return (int)longVal;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // Always written back as long, so after the first edit the stored value is a boxed
                // long rather than the default int.
                this.FilterObject = (long)value;
                NotifyPropertyChanged(nameof(Filter));
            }
        }
        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="filters">The filter value list</param>
        /// <param name="index">The index of the filter value</param>
        public Int64FilterTargetVM(System.Collections.ObjectModel.ObservableCollection<(string, object)> filters, int index) : base(filters, index)
        {
        }
    }
}
