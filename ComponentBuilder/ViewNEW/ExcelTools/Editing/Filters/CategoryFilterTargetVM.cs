/*
 * Exposes one entry of a shared filter list as a category for editing; the getter casts whatever
 * the slot holds, and the setter writes the new category into the same slot, keeping its key, then
 * raises change notification.
 */
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI;
using SIMULTAN.Util;
using ParameterStructure.EXCEL;
using SIMULTAN.UI.Filters;
using ParameterStructure.Component;
using System.Collections.ObjectModel;
using System.ComponentModel;
using SIMULTAN.Exceptions;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// VM that converts the current filter to a <see cref="ParameterStructure.Component.Category"/>
    /// </summary>
    public class CategoryFilterTargetVM : BaseFilterTargetVM
    {
        /// <summary>
        /// The currentFilter
        /// </summary>
        public ParameterStructure.Component.Category Filter 
        { 
            // An entry holding any other type throws InvalidCastException here.
            get { return (ParameterStructure.Component.Category)this.FilterObject; }
            set 
            {
                this.FilterObject = value;
                this.NotifyPropertyChanged();
            }
        }

        public CategoryFilterTargetVM(ObservableCollection<(string, object)> filters, int index) : base(filters, index)
        {
        }
    }
}
