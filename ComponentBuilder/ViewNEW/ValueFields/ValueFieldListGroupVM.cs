using SIMULTAN.UI;
using SIMULTAN.UI.Converter;
using SIMULTAN.UI.Filters;
using SIMULTAN.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Data;
using ParameterStructure.Values;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// A view model used to group <see cref="ReadonlyValueFieldVM"/>s by their <see cref="MultiValueType"/>
    /// </summary>
    public class ValueFieldListGroupVM : BaseValueFieldListVM
    {
        /// <summary>
        /// List of fields belonging to this group
        /// </summary>
        public ObservableCollection<ReadonlyValueFieldVM> Fields { get; private set; }
        /// <summary>
        /// View of currently applicable values in the <see cref="Fields"/> list
        /// </summary>
        public ICollectionView FieldsView { get; private set; }

        /// <inheritdoc />
        public override IEnumerable Children { get => FieldsView; }
        /// <inheritdoc />
        public override IEnumerable UnfilteredChildren { get => Fields; }

        /// <summary>
        /// The localized <see cref="MultiValueType"/> of this group
        /// </summary>
        public string TypeLocalizedNaming { get; private set; }
        /// <summary>
        /// The type of <see cref="MultiValueType"/> identifying this group
        /// </summary>
        public MultiValueType Type { get; private set; }

        /// <summary>
        /// Creates a new empty <see cref="ValueFieldListGroupVM"/>
        /// </summary>
        /// <param name="type">The <see cref="MultiValueType"/> of this group</param>
        public ValueFieldListGroupVM(MultiValueType type)
        {
            this.Type = type;
            this.Fields = new ObservableCollection<ReadonlyValueFieldVM>();
            // The default view sorts by name; live sorting moves an item again after a rename,
            // which the view would not do on its own.
            this.FieldsView = CollectionViewSource.GetDefaultView(Fields);
            FieldsView.SortDescriptions.Add(new SortDescription(nameof(ReadonlyValueFieldVM.Name), ListSortDirection.Ascending));
            ((ListCollectionView)FieldsView).IsLiveSorting = true;
            ((ListCollectionView)FieldsView).LiveSortingProperties.Add(nameof(ReadonlyValueFieldVM.Name));
            // Fields are shown only while IsMatch is true, so this view depends on the matches set
            // by Filter.
            FieldsView.Filter = FieldsViewFilter;

            MultiValueTypeToDescriptionConverter conv = new MultiValueTypeToDescriptionConverter();
            this.TypeLocalizedNaming = conv.Convert(this.Type, null, null, CultureInfo.InvariantCulture).ToString();
        }

        private bool FieldsViewFilter(object obj)
        {
            // Items of any other type are hidden.
            return (obj as ReadonlyValueFieldVM)?.IsMatch ?? false;
        }

        /// <inheritdoc />
        public override bool Filter(IFilter filter, Regex highlightRegex)
        {
            // The base call updates the match state of the fields, and only then does the refresh
            // show the new result; the reverse order would show stale matches.
            var res = base.Filter(filter, highlightRegex);
            // Update views
            FieldsView.Refresh();
            return res;
        }

        /// <inheritdoc />
        public override void GetSelectedItems(List<BaseValueFieldListVM> resultList)
        {
            // Asks each field rather than the group, so a selected group never adds itself.
            Fields.ForEach(x => x.GetSelectedItems(resultList));
        }
    }
}
