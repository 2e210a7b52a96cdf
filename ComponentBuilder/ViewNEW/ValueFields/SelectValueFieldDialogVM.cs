using ParameterStructure.Values;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Services.GenericWPFService.ValueFieldFilters;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    [ContextRibbonGroup("PART_Contextual_NetworkList")]
    public class SelectValueFieldDialogVM : BaseDockWidgetVM
    {
        /// <summary>
        /// Groups for all <see cref="MultiValue"/> types
        /// </summary>
        public ObservableCollection<ValueFieldListGroupVM> Groups { get; private set; }
        /// <summary>
        /// Contains updated views of the filtered <see cref="MultiValue"/> types in <see cref="Groups"/>
        /// </summary>
        public ICollectionView GroupsView { get; private set; }
        /// <summary>
        /// The filter that currently applies to the <see cref="Groups"/>
        /// </summary>
        public IFilter CurrentFilter { get; set; }

        private Regex highlightRegex;
        /// <summary>
        /// The Regex used to highlight text in the list 
        /// </summary>
        public Regex HighlightRegex
        {
            get => highlightRegex;
            set
            {
                highlightRegex = value;
                NotifyPropertyChanged(nameof(HighlightRegex));
            }
        }

        /// <summary>
        /// The currently selected item. Null if only groups are selected.
        /// </summary>
        public MultiValue SelectedItem { get; set; }

        private bool hasSelectedItems;
        /// <summary>
        /// True if one or more items are currently selected
        /// </summary>
        public bool HasSelectedItems
        {
            get { return hasSelectedItems; }
            set
            {
                hasSelectedItems = value;
                NotifyPropertyChanged(nameof(HasSelectedItems));
            }
        }

        /// <summary>
        /// Creates a new SelectValueFieldDialogVM which only shows tables, values and functions
        /// </summary>
        public SelectValueFieldDialogVM(MultiValueFactory valueFieldManager, IServicesProvider serviceProvider)
            : this(valueFieldManager, new ValueFieldTypeFilter(new List<MultiValueType>() { MultiValueType.TABLE, MultiValueType.VALUE, MultiValueType.FUNCTION }), serviceProvider) { }
        /// <summary>
        /// Creates a new SelectValueFieldDialogVM
        /// </summary>
        /// <param name="valueFieldManager">The ValueFieldManager containing the available ValueFields</param>
        /// <param name="filter">The filter that applies to available ValueFields</param>
        public SelectValueFieldDialogVM(MultiValueFactory valueFieldManager, IValueFieldFilter filter, IServicesProvider serviceProvider) : base("SelectValueFieldDialogNow", serviceProvider)
        {
            this.Title = SIMULTAN.Lang.CM_VALUEFIELD_TITLE;

            this.Groups = new ObservableCollection<ValueFieldListGroupVM>();
            // The default view is shared by everything bound to Groups, so the sort and filter set
            // on it apply there as well.
            this.GroupsView = CollectionViewSource.GetDefaultView(Groups) as ListCollectionView;

            // Groups are ordered by their localized type name rather than by the enum order.
            GroupsView.SortDescriptions.Add(new SortDescription(nameof(ValueFieldListGroupVM.TypeLocalizedNaming), ListSortDirection.Ascending));

            // Only fields passing the given filter are wrapped; fields added to the record later
            // do not appear in this dialog.
            var valueFields = valueFieldManager.ValueRecord.Where(x => filter.Filter(x));
            foreach (var item in valueFields)
                AddItem(item);

            // The filter is set after filling, and each call to it also refreshes that group's
            // children and highlighting.
            GroupsView.Filter = ViewFilter;
        }

        private ReadonlyValueFieldVM AddItem(MultiValue field)
        {
            // Reuses the group for this type, so each type has at most one group, created the
            // first time a field of that type appears.
            var group = Groups.FirstOrDefault(x => x.Type == field.MVType);
            if (group == null)
            {
                group = new ValueFieldListGroupVM(field.MVType);
                this.Groups.Add(group);
            }

            var valueField = new ReadonlyValueFieldVM(field, ServiceProvider);
            group.Fields.Add(valueField);
            return valueField;
        }

        public void SelectionChanged()
        {
            var selection = new List<BaseValueFieldListVM>();
            // Groups report only their selected fields, so the list holds only value field items.
            Groups.ForEach(x => x.GetSelectedItems(selection));

            // Only allow single selection, this is not a multi-select dialog
            var selectedVF = selection.FirstOrDefault(x => x is ReadonlyValueFieldVM) as ReadonlyValueFieldVM;
            if (selectedVF == null) // only groups are selected
                SelectedItem = null;
            else
                SelectedItem = selectedVF.Field;

            // This setter raises a change notification, so bindings to HasSelectedItems update
            // by themselves.
            this.HasSelectedItems = selection.Count > 0;
        }

        public void Filter(IFilter filter, Regex highlightRegex)
        {
            this.CurrentFilter = filter;
            this.HighlightRegex = highlightRegex;
            // Refreshing reruns ViewFilter, which applies the new filter and highlight to every
            // group.
            this.GroupsView.Refresh();
        }

        private bool ViewFilter(object obj)
        {
            // Anything that is not a group is hidden.
            return (obj as ValueFieldListGroupVM)?.Filter(CurrentFilter, HighlightRegex) ?? false;
        }
    }
}
