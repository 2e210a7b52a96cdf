/*
 * Exposes one entry of a shared filter list as a true/false choice for the UI.
 * BooleanFilterTargetVM reads the entry through the base FilterObject, which indexes Filters at
 * Index, and maps it onto one of the two shared BooleanVM instances, so a selection binds to the
 * same object each time. Writing a choice stores its plain bool back into the same slot and keeps
 * the entry's key.
 */
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using ParameterStructure.EXCEL;
using SIMULTAN.UI.Filters;
using ParameterStructure.Component;
using System.Collections.ObjectModel;
using SIMULTAN.Exceptions;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// VM that converts the current filter to the <see cref="BooleanVM"/> filter type
    /// </summary>
    public class BooleanFilterTargetVM : BaseFilterTargetVM
    {
        /// <summary>
        /// All available filters
        /// </summary>
        public static readonly IEnumerable<BooleanVM> AvailableFilters = new List<BooleanVM>()
        {
            new BooleanVM(true, SIMULTAN.Lang.CM_TRUE),
            new BooleanVM(false, SIMULTAN.Lang.CM_FALSE),
        };

        /// <summary>
        /// The current filter
        /// </summary>
        public BooleanVM Filter
        {
            get
            {
                // Entries may hold a real bool or its text form; TryParse accepts "true" or
                // "False" regardless of case, and both forms resolve to the same shared instance.
                if (this.FilterObject is bool filterObj)
                {
                    return AvailableFilters.First(x => x.Value == filterObj);
                }
                else if (this.FilterObject is string filterString && Boolean.TryParse(filterString, out bool filterBool))
                {
                    return AvailableFilters.First(x => x.Value == filterBool);
                }
                // Any other value, including null or text such as "yes", has no matching choice.
                throw new NotSupportedException("Unsupported filter value");
            }
            set
            {
                // Stores the bool rather than the BooleanVM, so a text entry becomes a bool after
                // the first edit.
                this.FilterObject = value.Value;
                this.NotifyPropertyChanged();
            }
        }

        public BooleanFilterTargetVM(ObservableCollection<(string, object)> filters, int index) : base(filters, index)
        {
        }
    }

    public class BooleanVM
    {
        /// <summary>
        /// The actual boolean
        /// </summary>
        public bool Value { get; }

        /// <summary>
        /// Text that is displayed in ui
        /// </summary>
        public string Text { get; }

        public BooleanVM(bool value, string text)
        {
            Value = value;
            Text = text;
        }
    }
}
