/*
 * Wraps one Excel write rule (an ExcelMappingNode) as a tree item for an editor, and builds a
 * child view model for each child rule. It mirrors the rule's bound properties into
 * MappingProperties and its filter patterns into Filters. It listens to the rule's collection and
 * property change events so the view model tree stays in step with the model. The properties a
 * rule may map or filter on come from reflection over attributed model types, built once and
 * cached in a static dictionary keyed by subject. Commands that act on selection (move, duplicate)
 * read the selection held by the shared ExcelToolsEditWidgetVM. The enabled state passes down the
 * tree from parent to child.
 */
using ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters;
using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using SIMULTAN.UI.Controls;
using SIMULTAN.Util;
using SIMULTAN.Util.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.RulesToExcel
{
    /// <summary>
    /// Must be disposed when removed from the tree so that its handlers on the model rule are
    /// detached.
    /// </summary>
    public class ExcelMappingRuleVM : BaseTreeViewItemVM, IDisposable
    {
        /// <summary>
        /// Lists eight subjects for selection, but MappingSourceProperties has entries for only
        /// Parameter, Component and GeometricRelationship, so the other subjects end up with empty
        /// property and filter lists in UpdateAvailableProperties.
        /// </summary>
        public static IEnumerable<MappingSubject> MappingSources { get; } = new List<MappingSubject>()
        {
            MappingSubject.Component,
            MappingSubject.Parameter,
            MappingSubject.Function,
            MappingSubject.Geometry,
            MappingSubject.GeometryTransformation,
            MappingSubject.Order,
            MappingSubject.List,
            MappingSubject.GeometricRelationship,
        };

        /// <summary>
        /// This single-entry list backs the strategy filter built in CreateStrategyFilter, and
        /// serves as both its filter list and its collection view source. The entry can be filtered
        /// on but cannot be bound as a mapped property.
        /// </summary>
        private static List<ExcelMappingSourceProperty> StrategySourceProperties = new List<ExcelMappingSourceProperty>()
        {
            new ExcelMappingSourceProperty("Strategy", nameof(SIMULTAN.Lang.SIM_COMPONENT_STRATEGY), typeof(TraversalStrategy), filterKey: "Strategy", isFilterable: true, isPropertyable: false),
        };

        //Handle translation of properties to other properties (e.g.: RangeOfValuesPerProperty -> Range)
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ExcelMappingNode.Subject), new List<string>() { nameof(SelectedMappingSource) } },
            { nameof(ExcelMappingNode.OrderHorizontally), new List<string>() { nameof(IsHorizontal) } },
            { nameof(ExcelMappingNode.RangeOfValuesPerProperty), new List<string>() { nameof(Range) } },
            { nameof(ExcelMappingNode.NodeName), new List<string>() { nameof(Name) } },
            { nameof(ExcelMappingNode.OffsetFromParent), new List<string>() { nameof(Info) } },
            { nameof(ExcelMappingNode.OffsetBtwApplications), new List<string>() { nameof(Info) } },
            { nameof(ExcelMappingNode.NodeIsActive), new List<string>() { nameof(IsSelfEnabled) } },
        };

        private static Dictionary<MappingSubject, IEnumerable<ExcelMappingSourceProperty>> mappingSourceProperties;
        /// <summary>
        /// Built lazily on first access, then the same dictionary is returned on every later access
        /// by every instance.
        /// </summary>
        public static Dictionary<MappingSubject, IEnumerable<ExcelMappingSourceProperty>> MappingSourceProperties
        {
            get
            {
                if (mappingSourceProperties == null)
                {
                    mappingSourceProperties = GenerateMappingSourceProperties();
                }
                return mappingSourceProperties;
            }
        }

        #region Properties

        /// <summary>
        /// Holds the Properties dictionary that currently carries the Properties_CollectionChanged
        /// handler, so the handler can be detached from the old dictionary when the rule's
        /// Properties instance is replaced.
        /// </summary>
        ObservableDictionary<string, Type> boundProperties;
        private ExcelMappingRuleVM parentVM;

        /// <summary>
        /// The model node this view model wraps. Most public properties read from and write to it
        /// directly.
        /// </summary>
        public ExcelMappingNode Rule { get; }
        public ExcelToolsEditWidgetVM ControlVM { get; }

        /// <summary>
        /// Child view models, kept in the same order as Rule.Children by
        /// Children_CollectionChanged.
        /// </summary>
        public ObservableCollection<ExcelMappingRuleVM> Rules { get; }

        /// <summary>
        /// The setter does not raise a notification itself. The change comes back through
        /// Rule_PropertyChanged, which maps NodeName to Name.
        /// </summary>
        public string Name
        {
            get { return Rule.NodeName; }
            set { Rule.NodeName = value; }
        }



        ObservableCollection<ExcelMappingRuleSourcePropertyVM> mappingProperties;
        IEnumerable<ExcelMappingSourceProperty> availableProperties;
        ICollectionView availablePropertiesView;

        IEnumerable<ExcelMappingSourceProperty> availableFilterProperties;
        ICollectionView availableFilterPropertiesView;
        ObservableCollection<ExcelMappingRuleFilterVM> filter;
        bool isSubtreeEnabled;

        /// <summary>
        /// Raises a notification only when the value differs. It does not rebuild
        /// AvailableProperties on its own.
        /// </summary>
        public MappingSubject SelectedMappingSource
        {
            get
            {
                return Rule.Subject;
            }
            set
            {
                if (Rule.Subject != value)
                {
                    Rule.Subject = value;
                    NotifyPropertyChanged(nameof(SelectedMappingSource));
                }
            }
        }

        public ObservableCollection<ExcelMappingRuleSourcePropertyVM> MappingProperties
        {
            get { return mappingProperties; }
            set
            {
                mappingProperties = value;
                NotifyPropertyChanged(nameof(MappingProperties));
            }
        }
        public IEnumerable<ExcelMappingSourceProperty> AvailableProperties
        {
            get { return availableProperties; }
            set
            {
                availableProperties = value;
                NotifyPropertyChanged(nameof(AvailableProperties));

                // The default view of the new collection is given an ascending sort by display
                // text. Each call supplies a new list, so the sort is added once per list.
                ListCollectionView listCollectionView = CollectionViewSource.GetDefaultView(value) as ListCollectionView;
                listCollectionView.SortDescriptions.Add(new SortDescription(nameof(ExcelMappingSourceProperty.DisplayText), ListSortDirection.Ascending));
                AvailablePropertiesView = listCollectionView;
            }
        }
        /// <summary>
        /// The setter also refreshes HasProperties and AddPropertyCommand's can-execute state, so
        /// the command must exist before this setter first runs.
        /// </summary>
        public ICollectionView AvailablePropertiesView
        {
            get { return availablePropertiesView; }
            set
            {
                availablePropertiesView = value;
                NotifyPropertyChanged(nameof(AvailablePropertiesView));
                NotifyPropertyChanged(nameof(HasProperties));

                (AddPropertyCommand as LCommand).RaiseExecuteChanged();
            }
        }

        /// <summary>
        /// Same pattern as AvailableProperties: sorts the default view by display text, then
        /// publishes it through AvailableFilterPropertiesView.
        /// </summary>
        public IEnumerable<ExcelMappingSourceProperty> AvailableFilterProperties
        {
            get { return availableFilterProperties; }
            set
            {
                availableFilterProperties = value;
                NotifyPropertyChanged(nameof(AvailableFilterProperties));

                var listCollectionView = CollectionViewSource.GetDefaultView(availableFilterProperties) as ListCollectionView;
                listCollectionView.SortDescriptions.Add(new SortDescription(nameof(ExcelMappingSourceProperty.DisplayText), ListSortDirection.Ascending));
                AvailableFilterPropertiesView = listCollectionView;
            }
        }

        public ICollectionView AvailableFilterPropertiesView
        {
            get => availableFilterPropertiesView; set
            {
                availableFilterPropertiesView = value;
                NotifyPropertyChanged(nameof(AvailableFilterPropertiesView));
                NotifyPropertyChanged(nameof(HasFilterProperties));
                (AddFilterCommand as LCommand).RaiseExecuteChanged();
            }
        }

        /// <summary>
        /// Both flags read the backing lists, so they are only valid after
        /// UpdateAvailableProperties has run in the constructor.
        /// </summary>
        public bool HasProperties => availableProperties.Any();
        public bool HasFilterProperties => availableFilterProperties.Any();

        public ObservableCollection<ExcelMappingRuleFilterVM> Filters
        {
            get { return filter; }
            set { filter = value; NotifyPropertyChanged(nameof(Filters)); }
        }

        public bool IsHorizontal
        {
            get { return Rule.OrderHorizontally; }
        }

        public ExcelMappingRange Range
        {
            get { return Rule.RangeOfValuesPerProperty; }
        }

        public string Info
        {
            get
            {
                // Fills the localized template with the offset from the parent (X, then Y) and
                // then the offset between applications (X, then Y). A change to either offset
                // raises Info through the translation table.
                return string.Format(SIMULTAN.Lang.CM_EXCELEDIT_WRITERULE_INFO, Rule.OffsetFromParent.X, Rule.OffsetFromParent.Y, Rule.OffsetBtwApplications.X, Rule.OffsetBtwApplications.Y);
            }
        }

        /// <summary>
        /// Shows only this node's own flag. The effective state, which also depends on ancestors,
        /// is IsSubtreeEnabled.
        /// </summary>
        public bool IsSelfEnabled
        {
            get { return Rule.NodeIsActive; }
            set { Rule.NodeIsActive = value; }
        }

        /// <summary>
        /// Set only by UpdateIsEnabled. It is true only when this node and every ancestor up to the
        /// root are active.
        /// </summary>
        public bool IsSubtreeEnabled
        {
            get
            {
                return isSubtreeEnabled;
            }

            private set
            {
                isSubtreeEnabled = value;
                NotifyPropertyChanged(nameof(IsSubtreeEnabled));
            }
        }

        public ICommand AddPropertyCommand { get; }
        public ICommand AddFilterCommand { get; }
        /// <summary>
        /// Add and remove are delegated to the shared widget view model, so every node exposes the
        /// same command instances.
        /// </summary>
        public ICommand AddRuleCommand { get => ControlVM.AddRuleCommand; }
        public ICommand RemoveRuleCommand { get => ControlVM.RemoveRulesCommand; }
        public ICommand MoveUpCommand { get; }
        public ICommand MoveDownCommand { get; }
        public ICommand DuplicateCommand { get; }

        /// <summary>
        /// Gives the tree base class the child view models for hierarchical display.
        /// </summary>
        public override IEnumerable Children => Rules;

        /// <summary>
        /// When false, Properties_CollectionChanged leaves MappingProperties untouched. It still
        /// refreshes the add-property command.
        /// </summary>
        public bool HandlePropertyCollectionChanges { get; set; } = true;

        #endregion

        /// <summary>
        /// Builds the whole subtree at once, because each child view model is created from
        /// rule.Children inside the Rules initializer and recursively builds its own children.
        /// </summary>
        public ExcelMappingRuleVM(ExcelMappingNode rule, ExcelMappingRuleVM parentVM, ExcelToolsEditWidgetVM controlVM)
        {
            this.ControlVM = controlVM;
            this.parentVM = parentVM;

            // Rule must be set before Rules is initialized, because the child view models read
            // rule.Children and call back into this instance as their parent.
            this.Rule = rule;

            //Init Rules
            this.Rules = new ObservableCollection<ExcelMappingRuleVM>(rule.Children.Select(x => new ExcelMappingRuleVM(x, this, this.ControlVM)));

            //Init commands
            this.AddPropertyCommand = new LCommand((x) => OnAddPropertyCommand(), (x) => AvailableProperties.Count() > Rule.Properties.Count);
            // The commands are created before UpdateAvailableProperties, because the view setters
            // it triggers call RaiseExecuteChanged on them. AddProperty can run only while there
            // are more available properties than bound ones; for example, with 5 available and 5
            // bound it is disabled.
            this.AddFilterCommand = new LCommand((x) => OnAddFilterProperty(), (x) => HasFilterProperties);

            //Available Properties
            UpdateAvailableProperties();

            //The mapping properties. For each property from the VM we have to find the corresponding property in the SourceProperties
            this.MappingProperties = new ObservableCollection<ExcelMappingRuleSourcePropertyVM>(Rule.Properties.Select(x => new ExcelMappingRuleSourcePropertyVM(this.AvailableProperties.FirstOrDefault(vm => vm.PropertyName == x.Key), this)));

            //Filters
            this.Filters = new ObservableCollection<ExcelMappingRuleFilterVM>(Rule.PatternsToMatchInProperty.Select((x, xi) => new ExcelMappingRuleFilterVM(xi, Rule.PatternsToMatchInProperty, AvailableFilterProperties, AvailableFilterPropertiesView)));
            // Filters holds one view model per pattern, identified by its index into
            // PatternsToMatchInProperty rather than by value. Component rules also get a strategy
            // filter at position 0, which is backed by its own separate list.
            if (Rule.Subject == MappingSubject.Component)
            {
                this.Filters.Insert(0, CreateStrategyFilter(Rule));
            }

            //Init move-up / move-down
            this.MoveUpCommand = new LCommand((x) => OnMoveUpCommand(), (x) => OnMoveUpCommand_CanExecute());
            this.MoveDownCommand = new LCommand((x) => OnMoveDownCommand(), (x) => OnMoveDownCommand_CanExecute());

            this.DuplicateCommand = new LCommand((x) => OnDuplicateCommand(), (x) => OnDuplicateCommand_CanExecute());

            // The handlers are attached only after the collections are fully built, so the events
            // never see a half-built view model.
            boundProperties = Rule.Properties;
            ((INotifyCollectionChanged)Rule.PatternsToMatchInProperty).CollectionChanged += PatternsToMatchInProperty_CollectionChanged;
            Rule.Properties.CollectionChanged += Properties_CollectionChanged;
            // Handles replacement of the Properties dictionary, changes to the active flag, and
            // forwarding of notifications through the translation table.
            Rule.PropertyChanged += Rule_PropertyChanged;

            //Subcribe to child collection changed.
            ((INotifyCollectionChanged)rule.Children).CollectionChanged += Children_CollectionChanged;

            // Child view models compute their state while this node's isSubtreeEnabled still holds
            // its default false. This final call sets this node's state and recurses into the
            // children, which corrects theirs.
            UpdateIsEnabled();
        }

        #region Commands

        /// <summary>
        /// Adds the first available property that is not yet a key in Rule.Properties. The
        /// resulting Add event creates the matching MappingProperties entry through
        /// Properties_CollectionChanged.
        /// </summary>
        private void OnAddPropertyCommand()
        {
            var property = AvailableProperties.FirstOrDefault(x => !Rule.Properties.ContainsKey(x.PropertyName));
            if (property != null)
            {
                Rule.Properties.Add(property.PropertyName, property.PropertyType);
            }
        }

        /// <summary>
        /// Adds a pattern to the model only. The new filter view model is created by
        /// PatternsToMatchInProperty_CollectionChanged.
        /// </summary>
        private void OnAddFilterProperty()
        {
            if (HasFilterProperties)
            {
                // Prefers a filterable property that no existing pattern uses yet.
                var filterProperty = AvailableFilterProperties.FirstOrDefault(x => x.IsFilterable && !Rule.PatternsToMatchInProperty.Any(f => f.Item1 == x.PropertyName));
                if (filterProperty == null)
                {
                    // If every filterable property already has a pattern, the first one is reused,
                    // so duplicate pattern names are allowed. First cannot throw here, because
                    // HasFilterProperties was checked above.
                    filterProperty = AvailableFilterProperties.First(x => x.IsFilterable);
                }
                // The pattern value starts at the default that the filter view model defines for
                // the property's type and filter key.
                Rule.PatternsToMatchInProperty.Add((filterProperty.PropertyName, ExcelMappingRuleFilterVM.DefaultValue(filterProperty.PropertyType, filterProperty.FilterKey)));
            }
        }

        /// <summary>
        /// Checks the can-execute condition again because the command may be invoked directly. Root
        /// rules are moved by the tool, nested rules by their parent node.
        /// </summary>
        private void OnMoveDownCommand()
        {
            if (OnMoveDownCommand_CanExecute())
            {
                if (Rule.Parent == null)
                {
                    this.ControlVM.Tool.MoveRuleDown(Rule);
                }
                else
                {
                    Rule.Parent.MoveRuleDown(Rule);
                }
            }
        }

        private bool OnMoveDownCommand_CanExecute()
        {
            var index = IndexInParent();
            // For example, with 3 siblings a rule at index 2 gives 2 < 2, which is false, so the
            // last rule cannot move down. Moving also requires exactly one selected write rule.
            return index.index < (index.count - 1) && ControlVM.SelectedWriteRules.Count == 1;
        }

        /// <summary>
        /// Mirrors OnMoveDownCommand: root rules move through the tool and nested rules through
        /// their parent. The view model reorders when the model raises a Move event.
        /// </summary>
        private void OnMoveUpCommand()
        {
            if (OnMoveUpCommand_CanExecute())
            {
                if (Rule.Parent == null)
                {
                    ControlVM.Tool.MoveRuleUp(Rule);
                }
                else
                {
                    Rule.Parent.MoveRuleUp(Rule);
                }
            }
        }

        private bool OnMoveUpCommand_CanExecute()
        {
            var index = IndexInParent();
            // The first sibling (index 0) cannot move up, and exactly one rule must be selected.
            return index.index > 0 && ControlVM.SelectedWriteRules.Count == 1;
        }

        /// <summary>
        /// Copies every selected write rule, not just this one, and then selects the copies.
        /// </summary>
        private void OnDuplicateCommand()
        {
            List<(ExcelMappingNode, ExcelMappingRuleVM)> duplicatedRules = new List<(ExcelMappingNode, ExcelMappingRuleVM)>();

            // The selection is copied to a list first, because adding copies can change the tree
            // while the loop runs.
            foreach (var rule in ControlVM.SelectedWriteRules.ToList())
            {
                // The name is derived from the original node name, with a predicate that never
                // reports a name as taken.
                string copyName = AdmissibilityQueries.FindCopyName(rule.Rule.NodeName, x => false);
                ExcelMappingNode copyNode = ExcelMappingNode.Copy(rule.Rule, copyName);

                // Add duplicated root rules to the tool
                if (copyNode.Parent == null)
                {
                    // Only copies without a parent are added here, to the tool's input rules.
                    ControlVM.Tool.InputRules.Add(copyNode);
                }

                // Stores the original's parent view model, which is where the copy's view model is
                // looked up after the add events have created it.
                duplicatedRules.Add((copyNode, rule.parentVM));
            }

            // All selections are cleared first so that only the copies end up selected.
            if (duplicatedRules.Count > 0)
            {
                //Select new rules
                ControlVM.DeselectAll(ControlVM.WriteRules);
                // Despite its name, this flag marks that no copy has been scrolled to yet. Only
                // the first copy found is brought into view and put into edit mode.
                bool scrolled = true;
                foreach (var rule in duplicatedRules)
                {
                    ExcelMappingRuleVM ruleVM = null;
                    if (rule.Item2 != null)
                    {
                        // The copy is found by reference among the parent's child view models.
                        // Those view models exist only if Children_CollectionChanged created them;
                        // if no match is found, the copy is silently skipped.
                        ruleVM = rule.Item2.Rules.FirstOrDefault(x => x.Rule == rule.Item1);
                    }
                    else
                    {
                        // Root copies are looked up in the widget's top-level write rule view
                        // models.
                        ruleVM = ControlVM.WriteRules.FirstOrDefault(x => x.Rule == rule.Item1);
                    }

                    if (ruleVM != null)
                    {
                        ruleVM.IsSelected = true;

                        if (scrolled)
                        {
                            ruleVM.BringIntoView();
                            ruleVM.IsEditing = true;
                            scrolled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enabled whenever at least one write rule is selected, whichever node the command is
        /// invoked on.
        /// </summary>
        private bool OnDuplicateCommand_CanExecute()
        {
            return ControlVM.SelectedWriteRules.Count > 0;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Keeps MappingProperties in step with Rule.Properties for Add and Remove only. Any other
        /// action throws, including Reset and Replace.
        /// </summary>
        private void Properties_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (HandlePropertyCollectionChanges)
            {
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                {
                    // The matching entry is found by property name. If the name is not among
                    // AvailableProperties, the new entry receives null.
                    foreach (KeyValuePair<string, Type> kvp in e.NewItems)
                    {
                        MappingProperties.Add(new ExcelMappingRuleSourcePropertyVM(this.AvailableProperties.FirstOrDefault(vm => vm.PropertyName == kvp.Key), this));
                    }
                }
                else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    foreach (KeyValuePair<string, Type> kvp in e.OldItems)
                    {
                        // Removes only the first entry with that property name.
                        MappingProperties.RemoveFirst(x => x.SelectedProperty.PropertyName == kvp.Key);
                    }
                }
                else throw new NotSupportedException("Action not supported");
            }

            (AddPropertyCommand as LCommand).RaiseExecuteChanged();
        }

        /// <summary>
        /// Filter view models hold indexes into PatternsToMatchInProperty, so after a change each
        /// one must either be removed or refreshed.
        /// </summary>
        private void PatternsToMatchInProperty_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        // The filter's index is taken from the position the collection reports,
                        // so patterns that share the same name and value each get their own
                        // view model.
                        Filters.Add(new ExcelMappingRuleFilterVM(e.NewStartingIndex + i,
                                                                 this.Rule.PatternsToMatchInProperty,
                                                                 this.AvailableFilterProperties,
                                                                 this.AvailableFilterPropertiesView));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Removes the view models whose index now lies past the list's end. For
                    // example, with 3 patterns and one removed, the count becomes 2 and the view
                    // model at index 2 goes. The FilterList check keeps the strategy filter, which
                    // points to its own list.
                    Filters.RemoveWhere(x => x.Index >= Rule.PatternsToMatchInProperty.Count && x.FilterList == Rule.PatternsToMatchInProperty, x => x.Dispose());
                    // The remaining view models reread their entry, since the removed item may
                    // have been in the middle and shifted later entries down by one.
                    Filters.ForEach(x => x.Update());
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // On Reset every filter is disposed and rebuilt from scratch. The strategy
                    // filter is recreated at position 0 for Component rules, as in the
                    // constructor.
                    Filters.ForEach(x => x.Dispose());
                    Filters.Clear();
                    Filters.AddRange(Rule.PatternsToMatchInProperty.Select((x, xi) => new ExcelMappingRuleFilterVM(xi, Rule.PatternsToMatchInProperty,
                                                                                                                    AvailableFilterProperties,
                                                                                                                    AvailableFilterPropertiesView)));
                    if (Rule.Subject == MappingSubject.Component)
                    {
                        this.Filters.Insert(0, CreateStrategyFilter(Rule));
                    }
                    break;

                // Replacements are ignored here, so a filter view model shows a replaced value
                // only if it tracks that change itself.
                case NotifyCollectionChangedAction.Replace:
                    break;

                default:
                    throw new NotSupportedException("Operation not supported");

            }
        }

        //Listen for Properties to change. Update accordingly.
        private void Rule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This branch runs when the whole Properties dictionary is replaced, not when its
            // entries change.
            if (e.PropertyName == nameof(Rule.Properties))
            {
                // The handler is detached from the old dictionary first, so it stops receiving
                // events after it is replaced.
                if (boundProperties != null)
                    boundProperties.CollectionChanged -= Properties_CollectionChanged;
                boundProperties = Rule.Properties;

                // The available lists are rebuilt before MappingProperties, because the rebuild
                // looks up each key among AvailableProperties.
                UpdateAvailableProperties();

                //Property was changed -> Update
                MappingProperties = new ObservableCollection<ExcelMappingRuleSourcePropertyVM>(Rule.Properties.Select(x => new ExcelMappingRuleSourcePropertyVM(this.AvailableProperties.FirstOrDefault(vm => vm.PropertyName == x.Key), this)));

                // The handler is attached to the new dictionary afterwards, so the rebuild does
                // not also arrive as Add events.
                if (boundProperties != null)
                    boundProperties.CollectionChanged += Properties_CollectionChanged;
                (AddPropertyCommand as LCommand).RaiseExecuteChanged();
            }

            // A change to this node's own flag recomputes the effective state for this node and
            // its whole subtree.
            if (e.PropertyName == nameof(Rule.NodeIsActive))
            {
                UpdateIsEnabled();
            }

            // translate properties if needed
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> translation))
            {
                // Re-raises the model change under the view model property names bound in the UI.
                // For example, a change to OffsetFromParent or OffsetBtwApplications raises Info.
                translation.ForEach(x => NotifyPropertyChanged(x));
            }
        }

        /// <summary>
        /// Mirrors changes to rule.Children into Rules by position. Reset, Replace and other
        /// actions throw.
        /// </summary>
        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        // Inserting at NewStartingIndex + i keeps a multi-item add in the same
                        // order as the model.
                        Rules.Insert(e.NewStartingIndex + i, new ExcelMappingRuleVM((ExcelMappingNode)e.NewItems[i], this, this.ControlVM));
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        // Each iteration disposes and removes the item at the same index, because
                        // the later items shift down into that place after each removal.
                        Rules[e.OldStartingIndex].Dispose();
                        Rules.RemoveAt(e.OldStartingIndex);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Mirrors a single-item move. This is the event produced when the parent
                    // reorders its children.
                    Rules.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    throw new NotSupportedException("Operation not supported");
            }
        }

        /// <summary>
        /// The move commands depend on how many rules are selected, so their can-execute state is
        /// refreshed here and in every descendant.
        /// </summary>
        public void OnSelectionChanged()
        {
            (MoveDownCommand as LCommand).RaiseExecuteChanged();
            (MoveUpCommand as LCommand).RaiseExecuteChanged();

            this.Rules.ForEach(x => x.OnSelectionChanged());
        }

        public void UpdateIsEnabled()
        {
            bool parentEnabled = true;
            if (this.parentVM != null)
            {
                parentEnabled = this.parentVM.IsSubtreeEnabled;
            }

            // This is an AND down the tree: if the parent is disabled, this node is disabled even
            // when its own flag is active.
            this.IsSubtreeEnabled = parentEnabled && Rule.NodeIsActive;

            this.Rules.ForEach(x => x.UpdateIsEnabled());
        }

        /// <summary>
        /// Collects the selected rules in depth-first order, parent before its children, into the
        /// list the caller passes in.
        /// </summary>
        public void AddSelection(List<ExcelMappingRuleVM> selectedRules)
        {
            if (IsSelected) selectedRules.Add(this);

            foreach (var rule in Rules)
            {
                rule.AddSelection(selectedRules);
            }
        }

        #endregion

        #region Auxiliary Functions

        //Fills MappingSourceProperties via Reflection of Component,Parameter,GeometricRelationship
        private static Dictionary<MappingSubject, IEnumerable<ExcelMappingSourceProperty>> GenerateMappingSourceProperties()
        {
            var result = new Dictionary<MappingSubject, IEnumerable<ExcelMappingSourceProperty>>
            {
                { MappingSubject.Parameter,             GeneratePropertiesFromType(typeof(ParameterStructure.Parameter.Parameter))              },
                { MappingSubject.Component,             GeneratePropertiesFromType(typeof(ParameterStructure.Component.Component))              },
                { MappingSubject.GeometricRelationship, GeneratePropertiesFromType(typeof(ParameterStructure.Geometry.GeometricRelationship))  },
            };
            return result;
        }

        /// <summary>
        /// Each public property carrying ExcelMappingPropertyAttribute becomes a source property,
        /// including attributes on inherited members. All reflected properties can be both bound
        /// and, per the attribute, filtered.
        /// </summary>
        private static List<ExcelMappingSourceProperty> GeneratePropertiesFromType(Type type)
        {
            List<ExcelMappingSourceProperty> result = new List<ExcelMappingSourceProperty>();
            //Get all properties via reflection
            foreach (var prop in type.GetProperties())
            {
                // Properties without the attribute are skipped.
                ExcelMappingPropertyAttribute attr = prop.GetCustomAttributes(typeof(ExcelMappingPropertyAttribute), true).FirstOrDefault() as ExcelMappingPropertyAttribute;
                if (attr != null)
                {
                    Type propType = attr.PropertyType;
                    // The attribute's PropertyType, when set, overrides the declared CLR type of
                    // the property.
                    if (propType == null) propType = prop.PropertyType;

                    result.Add(new ExcelMappingSourceProperty(prop.Name, attr.LocalizationKey, propType, attr.FilterKey, attr.IsFilterable, true));
                }
            }
            // Component also gets a Strategy entry that can be filtered but not bound, so it
            // appears only in the filter list.
            if (type == typeof(ParameterStructure.Component.Component))
                result.Add(new ExcelMappingSourceProperty("Strategy", SIMULTAN.Lang.SIM_COMPONENT_STRATEGY, typeof(TraversalStrategy), "Strategy", isFilterable: true, isPropertyable: false));
            return result;
        }


        //Update the available properties upon Subject change
        private void UpdateAvailableProperties()
        {
            // Subjects without a reflected entry get empty lists, which leaves HasProperties and
            // HasFilterProperties false and both add commands disabled.
            if (MappingSourceProperties.TryGetValue(SelectedMappingSource, out var list))
            {
                this.AvailableProperties = list.Where(x => x.IsPropertyable).ToList();
                this.AvailableFilterProperties = list.Where(x => x.IsFilterable).ToList();
            }
            else
            {
                this.AvailableProperties = Enumerable.Empty<ExcelMappingSourceProperty>();
                this.AvailableFilterProperties = Enumerable.Empty<ExcelMappingSourceProperty>();
            }
        }

        //We need to know the index of the tool in the parent in order to move it
        (int index, int count) IndexInParent()
        {
            // Returns this rule's position among its siblings and the number of siblings. The move
            // commands use it to decide whether a move is possible.
            if (Rule.Parent != null)
            {
                return (Rule.Parent.Children.FindIndex(x => x == Rule), Rule.Parent.Children.Count);
            }
            else
            {
                // For root rules both the index and the count are reduced by one. For example,
                // with 4 input rules, the rule at index 1 gets (0, 3), so it cannot move up, and
                // the rule at index 3 gets (2, 3), so it cannot move down.
                return (ControlVM.Tool.InputRules.IndexOf(Rule) - 1, ControlVM.Tool.InputRules.Count - 1);
            }
        }

        /// <summary>
        /// The filter works on its own one-element collection whose value is the rule node itself,
        /// so edits to it never touch PatternsToMatchInProperty.
        /// </summary>
        private ExcelMappingRuleFilterVM CreateStrategyFilter(ExcelMappingNode rule)
        {
            // It always uses index 0, because its list holds exactly one entry.
            return new ExcelMappingRuleFilterVM(0,
                                                new ObservableCollection<(string, object)> {
                             new ValueTuple<string, object>(StrategySourceProperties[0].PropertyName, rule) },
                                                StrategySourceProperties,
                                                new ListCollectionView(StrategySourceProperties),
                                                false);
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Set after the first Dispose call, so later calls do nothing.
        /// </summary>
        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Clears all event listeners
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Detaches every handler the constructor attached to the rule and disposes the filter view
        /// models. Child view models are disposed by their parent when they are removed from Rules.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                // clear event handlers
                ((INotifyCollectionChanged)Rule.Children).CollectionChanged -= Children_CollectionChanged;
                ((INotifyCollectionChanged)Rule.PatternsToMatchInProperty).CollectionChanged -= PatternsToMatchInProperty_CollectionChanged;
                this.Rule.Properties.CollectionChanged -= Properties_CollectionChanged;

                this.Rule.PropertyChanged -= Rule_PropertyChanged;

                // clear collection filters
                this.Filters.ForEach(x => x.Dispose());
            }

            this.IsDisposed = true;
        }

        #endregion
    }
}
