using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// Abstract class for all filter targets
    /// </summary>
    public abstract class BaseFilterTargetVM : SIMULTAN.UI.ViewModelBase
    {
        /// <summary>
        /// The filter stored in the filters list
        /// </summary>
        public object FilterObject { get { return this.Filters[this.Index].Item2; } protected set { this.Filters[this.Index] = (this.Filters[this.Index].Item1, value); } }

        /// <summary>
        /// List of all filters. We need to know which position in the list 
        /// can be set. That's the main reason for that class.
        /// </summary>
        public ObservableCollection<(string, object)> Filters { get; }

        /// <summary>
        /// The index of FilterObject in the list <see cref="Filters"/>
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Index must be a valid position in filters, because every FilterObject access reads
        /// Filters[Index].
        /// </summary>
        protected BaseFilterTargetVM(ObservableCollection<(string, object)> filters, int index)
        {
            this.Filters = filters;
            this.Index = index;
        }
    }
}
