/*
 * Wraps an ExcelUnmappingRule for editing. It exposes the rule's name and two ordered lists of
 * (property name, value) patterns, one for components and one for parameters. Each pattern gets an
 * ExcelMappingRuleFilterVM that finds its pattern by position in the rule's list. The
 * CollectionChanged handlers therefore keep each view-model list the same length as its rule list
 * and refresh every item after a change. The add commands only append to the rule and let those
 * handlers build the view model, while duplication and removal act on the selection held by the
 * owning ExcelToolsEditWidgetVM.
 */
using ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters;
using ComponentBuilder.ViewNEW.ExcelTools.Editing.RulesToExcel;
using ParameterStructure.EXCEL;
using SIMULTAN.UI.Controls;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Specialized;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.FilteredRulesFromExcel
{
    /// <summary>
    /// The control view model for <see cref="ExcelUnmappingRule"/>s
    /// </summary>
    /// <seealso cref="BaseTreeViewItemVM" />
    public class FilteredRuleVM : BaseTreeViewItemVM, IDisposable
    {
        /// <summary>
        /// Maps a property name raised by the rule to the names this view model raises again. Only
        /// NodeName is listed, and it maps to Name, so bindings on Name follow renames made on the
        /// rule.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ParameterStructure.EXCEL.ExcelMappingNode.NodeName), new List<string>() { nameof(Name) } },
        };

        /// <summary>
        /// The owning editor. It supplies the remove command, the current selection of filtered
        /// rules and the OutputRules list that duplication adds to.
        /// </summary>
        private ExcelToolsEditWidgetVM controlVM;

        /// <summary>
        /// Gets the <see cref="ExcelUnmappingRule"/> represented by this view model
        /// </summary>
        public ExcelUnmappingRule Rule { get; }

        /// <summary>
        /// Gets or sets the display name.
        /// Maps to <see cref="ExcelUnmappingRule.NodeName"/>
        /// </summary>
        public string Name
        {
            get => Rule.NodeName;
            set => Rule.NodeName = value;
        }

        /// <summary>
        /// Gets a list of properties that are available as component filters
        /// </summary>
        public static IEnumerable<ExcelMappingSourceProperty> AvailableComponentFilter
        {
            get => ExcelMappingRuleVM.MappingSourceProperties[MappingSubject.Component];
        }

        private static ICollectionView availableComponentFilterView;
        /// <summary>
        /// Gets a view on <see cref="AvailableComponentFilter"/>
        /// </summary>
        public static ICollectionView AvailableComponentFilterView
        {
            get
            {
                // Built on first access and then shared by every instance, sorted by DisplayText
                // ascending.
                if (availableComponentFilterView == null)
                {
                    // The default view is shared by everything bound directly to this collection,
                    // so the sort description applies there as well.
                    var view = CollectionViewSource.GetDefaultView(AvailableComponentFilter) as ListCollectionView;
                    view.SortDescriptions.Add(new SortDescription(nameof(ExcelMappingSourceProperty.DisplayText), ListSortDirection.Ascending));
                    availableComponentFilterView = view;
                }
                return availableComponentFilterView;
            }
        }

        /// <summary>
        /// Gets the list of filters for components
        /// </summary>
        public ObservableCollection<ExcelMappingRuleFilterVM> ComponentFilters { get; }

        /// <summary>
        /// Gets the command used to add component filters
        /// </summary>
        public ICommand AddComponentFilterCommand { get; }

        /// <summary>
        /// Gets the remove command
        /// </summary>
        public ICommand RemoveRuleCommand { get => controlVM.RemoveRulesCommand; }

        /// <summary>
        /// Gets the duplicate command
        /// </summary>
        public ICommand DuplicateCommand { get; }


        /// <summary>
        /// Gets a list of properties that are available as parameter filters
        /// </summary>
        public static IEnumerable<ExcelMappingSourceProperty> AvailableParameterFilter
        {
            get => ExcelMappingRuleVM.MappingSourceProperties[MappingSubject.Parameter];
        }

        private static ICollectionView availableParameterFilterView;
        /// <summary>
        /// Gets a view on <see cref="AvailableParameterFilter"/>
        /// </summary>
        public static ICollectionView AvailableParameterFilterView
        {
            get
            {
                if (availableParameterFilterView == null)
                {
                    // Same lazily built, DisplayText-sorted shared view as for components, over
                    // the parameter property list.
                    var view = CollectionViewSource.GetDefaultView(AvailableParameterFilter) as ListCollectionView;
                    view.SortDescriptions.Add(new SortDescription(nameof(ExcelMappingSourceProperty.DisplayText), ListSortDirection.Ascending));
                    availableParameterFilterView = view;
                }
                return availableParameterFilterView;
            }
        }

        /// <summary>
        /// Gets the list of filters for parameters
        /// </summary>
        public ObservableCollection<ExcelMappingRuleFilterVM> ParameterFilters { get; }

        /// <summary>
        /// Gets the command used to add parameter filters
        /// </summary>
        public ICommand AddParameterFilterCommand { get; }



        /// <summary>
        /// Creates a new <see cref="FilteredRuleVM"/>
        /// </summary>
        /// <param name="rule">The rule</param>
        public FilteredRuleVM(ExcelUnmappingRule rule, ExcelToolsEditWidgetVM controlVM)
        {
            this.controlVM = controlVM;
            this.Rule = rule;
            // These three subscriptions are removed again in Dispose; until then the rule holds a
            // reference to this view model.
            rule.PropertyChanged += Rule_PropertyChanged;
            rule.PatternsToMatchInPropertyOfComp.CollectionChanged += ComponentFilter_CollectionChanged;
            rule.PatternsToMatchInPropertyOfParam.CollectionChanged += ParameterFilter_CollectionChanged;


            // The Select overload with an index gives each view model its position in the rule's
            // list. A filter reads its pattern as FilterList[Index], so the indices must stay
            // 0..Count-1 in list order.
            this.ComponentFilters = new ObservableCollection<ExcelMappingRuleFilterVM>(rule.PatternsToMatchInPropertyOfComp.Select((x, xi) =>
                new ExcelMappingRuleFilterVM(xi, rule.PatternsToMatchInPropertyOfComp, AvailableComponentFilter, AvailableComponentFilterView)));
            this.AddComponentFilterCommand = new LCommand(x => OnAddComponentFilterCommand());

            this.ParameterFilters = new ObservableCollection<ExcelMappingRuleFilterVM>(rule.PatternsToMatchInPropertyOfParam.Select((x, xi) =>
                new ExcelMappingRuleFilterVM(xi, rule.PatternsToMatchInPropertyOfParam, AvailableParameterFilter, AvailableParameterFilterView)));
            this.AddParameterFilterCommand = new LCommand(x => OnAddParameterFilterCommand());

            // Enabled only while the editor has at least one selected filtered rule, because the
            // command duplicates the whole selection, not just this rule.
            this.DuplicateCommand = new LCommand(x => OnDuplicateCommand(), x => OnDuplicateCommand_CanExecute());
        }

        private void Rule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Property names without an entry in propertyTranslation are ignored.
            if (propertyTranslation.TryGetValue(e.PropertyName, out var names))
            {
                names.ForEach(x => NotifyPropertyChanged(x));
            }
        }

        /// <summary>
        /// Filter view models are tied to positions, not to patterns, so syncing works on counts.
        /// Add appends view models with the next indices until the counts match, and Remove drops
        /// view models whose index is now past the end. Update then makes every view model read its
        /// slot again. Example: patterns [a,b,c] with view models 0,1,2; removing b leaves [a,c],
        /// so view model 2 is dropped and view model 1 shows c after Update.
        /// </summary>
        private void ComponentFilter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    while (ComponentFilters.Count < Rule.PatternsToMatchInPropertyOfComp.Count)
                    {
                        ComponentFilters.Add(new ExcelMappingRuleFilterVM(ComponentFilters.Count, Rule.PatternsToMatchInPropertyOfComp, AvailableComponentFilter, AvailableComponentFilterView));
                    }
                    ComponentFilters.ForEach(x => x.Update());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // The second delegate disposes each view model that is dropped.
                    ComponentFilters.RemoveWhere(x => x.Index >= Rule.PatternsToMatchInPropertyOfComp.Count, x => x.Dispose());
                    ComponentFilters.ForEach(x => x.Update());
                    break;
                // The list is replaced in place when a filter's SelectedProperty setter swaps its
                // own entry, and that filter already rebuilds its target, so nothing is done here.
                case NotifyCollectionChangedAction.Replace:
                    return;
                default:
                    // Any other action throws, including Move, and the Reset raised when the
                    // rule's list is cleared.
                    throw new NotSupportedException("Operation not supported");
            }
        }

        /// <summary>
        /// Mirrors the component handler for the parameter pattern list.
        /// </summary>
        private void ParameterFilter_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // As in the component case, existing parameter filters are refreshed after an
                    // add.
                    while (ParameterFilters.Count < Rule.PatternsToMatchInPropertyOfParam.Count)
                    {
                        ParameterFilters.Add(new ExcelMappingRuleFilterVM(ParameterFilters.Count, this.Rule.PatternsToMatchInPropertyOfParam, AvailableParameterFilter, AvailableParameterFilterView));
                    }
                    ParameterFilters.ForEach(x => x.Update());
                    break;
                case NotifyCollectionChangedAction.Remove:
                    ParameterFilters.RemoveWhere(x => x.Index >= Rule.PatternsToMatchInPropertyOfParam.Count, x => x.Dispose());
                    ParameterFilters.ForEach(x => x.Update());
                    break;
                case NotifyCollectionChangedAction.Replace:
                    return;
                default:
                    throw new NotSupportedException("Operation not supported");
            }
        }

        /// <summary>
        /// Picks the first filterable component property that no pattern uses yet. If every one is
        /// used, it falls back to the first filterable property, so duplicate patterns can arise.
        /// First throws when no property is filterable. The value comes from
        /// ExcelMappingRuleFilterVM.DefaultValue, which throws for unsupported types.
        /// </summary>
        private void OnAddComponentFilterCommand()
        {
            //The next unused filterable property
            var property = AvailableComponentFilter.FirstOrDefault(x => x.IsFilterable && !Rule.PatternsToMatchInPropertyOfComp.Any(f => f.Item1 == x.PropertyName));

            //If all filter properties are used, just use the first filterable filter
            if (property == null)
                property = AvailableComponentFilter.First(x => x.IsFilterable);

            // Only the rule is changed here. ComponentFilter_CollectionChanged reacts to this Add
            // and creates the matching filter view model.
            Rule.PatternsToMatchInPropertyOfComp.Add((property.PropertyName, ExcelMappingRuleFilterVM.DefaultValue(property.PropertyType, property.FilterKey)));
        }

        /// <summary>
        /// Same selection and fallback as the component case, over the parameter properties. The
        /// new filter view model comes from ParameterFilter_CollectionChanged.
        /// </summary>
        private void OnAddParameterFilterCommand()
        {
            //The next unused filterable property
            var property = AvailableParameterFilter.FirstOrDefault(x => x.IsFilterable && !Rule.PatternsToMatchInPropertyOfParam.Any(f => f.Item1 == x.PropertyName));

            //If all filter properties are used, just use the first filterable filter
            if (property == null)
                property = AvailableParameterFilter.First(x => x.IsFilterable);

            Rule.PatternsToMatchInPropertyOfParam.Add((property.PropertyName, ExcelMappingRuleFilterVM.DefaultValue(property.PropertyType, property.FilterKey)));
        }

        /// <summary>
        /// Copies every rule selected in the editor with the copy constructor and adds each copy to
        /// the tool's OutputRules. The selection then moves from the originals to the copies.
        /// </summary>
        private void OnDuplicateCommand()
        {
            //Create new rule
            var newRules = new List<ExcelUnmappingRule>();
            // Loops over a snapshot of the selection, so changes to it while copies are added do
            // not affect the loop.
            foreach (var selectedRule in this.controlVM.SelectedFilteredRules.ToList())
            {
                var copy = new ExcelUnmappingRule(selectedRule.Rule);
                controlVM.Tool.OutputRules.Add(copy);

                newRules.Add(copy);
            }

            //Deselect all
            this.controlVM.FilteredRules.ForEach(x => x.IsSelected = false);

            //Select Copied Items
            foreach (var rule in newRules)
            {
                // Copies are matched by reference in FilteredRules. A copy that has no view model
                // there yet is simply left unselected.
                var item = controlVM.FilteredRules.FirstOrDefault(x => x.Rule == rule);
                if (item != null)
                    item.IsSelected = true;
            }
        }

        private bool OnDuplicateCommand_CanExecute()
        {
            return controlVM.SelectedFilteredRules.Count > 0;
        }

        private bool isDisposed = false;
        public void Dispose()
        {
            // The flag makes repeated calls do nothing, so handlers are detached and children
            // disposed once.
            if (!isDisposed)
            {
                this.Rule.PropertyChanged -= Rule_PropertyChanged;
                this.Rule.PatternsToMatchInPropertyOfComp.CollectionChanged -= ComponentFilter_CollectionChanged;
                this.Rule.PatternsToMatchInPropertyOfParam.CollectionChanged -= ParameterFilter_CollectionChanged;

                // Each filter view model disposes its current filter target through its own
                // Dispose.
                this.ParameterFilters.ForEach(x => x.Dispose());
                this.ComponentFilters.ForEach(x => x.Dispose());

                isDisposed = true;
            }
        }
    }
}
