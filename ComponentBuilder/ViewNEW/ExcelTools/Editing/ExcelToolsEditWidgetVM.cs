/*
 * Provides the view model behind the editing widget for one ExcelTool, mirroring the tool's three
 * rule collections (InputRules, OutputRules, OutputRangeRules) into four observable lists of rule
 * view models that the view binds to. The constructor fills the lists from the tool and then
 * subscribes to the tool collections, so every later add or remove, including those made by the
 * commands here, reaches the view lists only through the CollectionChanged handlers.
 * SelectedExpanderIndex (0 to 3, or -1) chooses which list the add, remove, preview and debug
 * commands act on and which property groups are shown. The selection handlers build property
 * groups per list, keep the latest set per list, and dispose the set they replace. OnClosing
 * detaches the handlers and disposes everything the widget created.
 */
using SIMULTAN.Util;
using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ComponentBuilder.ViewNEW.ExcelTools.Debugging;
using ComponentBuilder.ViewNEW.ExcelTools.Editing.FilteredRulesFromExcel;
using ComponentBuilder.ViewNEW.ExcelTools.Editing.ParameterRulesFromExcel;
using ComponentBuilder.ViewNEW.ExcelTools.Editing.RangeRulesFromExcel;
using ComponentBuilder.ViewNEW.ExcelTools.Editing.RulesToExcel;
using ComponentBuilder.ViewNEW.ExcelTools.Preview;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using ParameterStructure.Parameter;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing
{
    /// <summary>
    /// VM for excel tools edit widget
    /// </summary>
    [ContextRibbonGroup("PART_Contextual_ExcelEdit")]
    public class ExcelToolsEditWidgetVM : BaseDockWidgetVM
    {
        #region Properties

        /// <summary>
        /// Backing parameter structure tool with rest
        /// </summary>
        public ExcelTool Tool { get; }
        /// <summary>
        /// Renaming also re-keys every component's MappingsPerExcelTool entry from the old tool
        /// name to the new one, so components keep their rules for this tool.
        /// </summary>
        public string Name
        {
            get => Tool.Name;
            set
            {
                // The components keep their mappings per tool name, so they move to the new name
                foreach (var c in ServiceProvider.GetService<ComponentFactory>().GetAllComponents())
                    if (c.MappingsPerExcelTool.TryGetValue(Tool.Name, out var rules) && c.MappingsPerExcelTool.Remove(Tool.Name))
                        c.MappingsPerExcelTool[value] = rules;
                // Must come after the loop, because the loop looks up entries under the still
                // unchanged Tool.Name. A component that already has an entry under the new name
                // gets it replaced by the moved rules.
                Tool.Name = value;
            }
        }
        public string MacroName
        {
            get => Tool.MacroName;
            set => Tool.MacroName = value;
        }
        /// <summary>
        /// Top-level write rule view models built from Tool.InputRules, skipping nodes for which
        /// ExcelMappingNode.IsNothing is true. Nested rules live in each view model's Rules.
        /// </summary>
        public ObservableCollection<ExcelMappingRuleVM> WriteRules { get; }
        /// <summary>
        /// View models for OutputRules whose UnmapByFilter is false. OutputRules with UnmapByFilter
        /// true go to FilteredRules, so each output rule appears in exactly one of the two lists.
        /// </summary>
        public ObservableCollection<ParameterRuleVM> ParameterRules { get; }
        public ObservableCollection<FilteredRuleVM> FilteredRules { get; }
        /// <summary>
        /// One view model per pair of OutputRangeRules entries: the even index holds the text
        /// mapping and the following odd index holds the value mapping.
        /// </summary>
        public ObservableCollection<RangeRuleVM> RangeRules { get; }

        /// <summary>
        /// The index of the expander, that is currently expanded. -1 for unexpanded
        /// </summary>
        public int SelectedExpanderIndex
        {
            get => selectedExpanderIndex;
            // Stores and announces the index before OnExpanderChanged runs. A value other than -1
            // to 3 is stored and announced, then OnExpanderChanged throws
            // ArgumentOutOfRangeException.
            set
            {
                selectedExpanderIndex = value;
                NotifyPropertyChanged(nameof(SelectedExpanderIndex));
                OnExpanderChanged(value);
            }
        }
        private int selectedExpanderIndex = -1;

        /// <summary>
        /// The four Has* properties are computed from the list counts and are not raised by the
        /// lists themselves. The CollectionChanged handlers raise them after each change.
        /// </summary>
        public bool HasWriteRules
        {
            get => WriteRules.Count > 0;
        }
        public bool HasParameterRules
        {
            get => ParameterRules.Count > 0;
        }
        public bool HasFilteredRules
        {
            get => FilteredRules.Count > 0;
        }
        public bool HasRangeRules
        {
            get => RangeRules.Count > 0;
        }

        /// <summary>
        /// Horizontal Offset for the write rules datagrid
        /// </summary>
        public double WriteHorizonalOffset
        {
            get => writeHorizonalOffset;
            set
            {
                writeHorizonalOffset = value;
                NotifyPropertyChanged(nameof(WriteHorizonalOffset));
            }
        }
        private double writeHorizonalOffset = 0;
        /// <summary>
        /// Horizontal Offset for the table to parameter datagrid
        /// </summary>
        public double ParameterHorizonalOffset
        {
            get => parameterHorizonalOffset;
            set
            {
                parameterHorizonalOffset = value;
                NotifyPropertyChanged(nameof(ParameterHorizonalOffset));
            }
        }
        private double parameterHorizonalOffset = 0;
        /// <summary>
        /// Horizontal Offset for the filtered by value datagrid
        /// </summary>
        public double FilteredHorizonalOffset
        {
            get => filteredHorizonalOffset;
            set
            {
                filteredHorizonalOffset = value;
                NotifyPropertyChanged(nameof(FilteredHorizonalOffset));
            }
        }
        private double filteredHorizonalOffset = 0;
        /// <summary>
        /// Horizontal Offset for the range datagrid
        /// </summary>
        public double RangeHorizonalOffset
        {
            get => rangeHorizonalOffset;
            set
            {
                rangeHorizonalOffset = value;
                NotifyPropertyChanged(nameof(RangeHorizonalOffset));
            }
        }
        private double rangeHorizonalOffset = 0;

        #endregion

        #region Commands

        public ICommand RemoveRulesCommand { get; }
        public ICommand AddRuleCommand { get; }
        public ICommand PreviewCommand { get; }
        public ICommand DebugCommand { get; }

        #endregion

        #region Properties Regarding Commands

        /// <summary>
        /// Replaced with a fresh list by the matching selection handler on every selection change.
        /// The commands read these lists, not the IsSelected flags.
        /// </summary>
        public List<ExcelMappingRuleVM> SelectedWriteRules { get; private set; } = new List<ExcelMappingRuleVM>();
        public List<ParameterRuleVM> SelectedParameterRules { get; private set; } = new List<ParameterRuleVM>();
        public List<FilteredRuleVM> SelectedFilteredRules { get; private set; } = new List<FilteredRuleVM>();
        public List<RangeRuleVM> SelectedRangeRules { get; private set; } = new List<RangeRuleVM>();

        #endregion

        #region Ctor

        /// <summary>
        /// Creates a new excel tool edit widget VM
        /// </summary>
        /// <param name="tool">The backing parameter structure tool</param>
        /// <param name="serviceProvider">Service provider</param>
        public ExcelToolsEditWidgetVM(ExcelTool tool, SIMULTAN.UI.Services.IServicesProvider serviceProvider) : base("Editing.ExcelToolsEditWidget", serviceProvider)
        {
            // The widget disposes its own property groups: the selection handlers dispose the set
            // they replace, and OnClosing disposes the last set of each list.
            DisposePropertyGroups = false;
            Title = string.Format(SIMULTAN.Lang.CM_EXCELEDIT_TITLE, tool.Name);
            Tool = tool;

            // Write rule view models are created with a null parent; child nodes are handled
            // inside ExcelMappingRuleVM.
            WriteRules = new ObservableCollection<ExcelMappingRuleVM>(
                tool.InputRules.Where(x => !ExcelMappingNode.IsNothing(x))
                                .Select(x => new ExcelMappingRuleVM(x, null, this)));
            // Subscribed only after WriteRules is filled, so the existing rules are not added
            // twice.
            Tool.InputRules.CollectionChanged += WriteRules_CollectionChanged;

            RemoveRulesCommand = new LCommand(x => OnRemoveRuleCommand(), x => OnRemoveRuleCommand_CanExecute());
            AddRuleCommand = new LCommand(x => OnAddRuleCommand(), x => OnAddRuleCommand_CanExecute());

            ParameterRules = new ObservableCollection<ParameterRuleVM>(
                tool.OutputRules.Where(x => !x.UnmapByFilter)
                                .Select(x => new ParameterRuleVM(x, this, ServiceProvider)));
            FilteredRules = new ObservableCollection<FilteredRuleVM>(
                tool.OutputRules.Where(x => x.UnmapByFilter)
                                .Select(x => new FilteredRuleVM(x, this)));
            Tool.OutputRules.CollectionChanged += OutputRules_CollectionChanged;

            RangeRules = new ObservableCollection<RangeRuleVM>();
            // Walks the entries two at a time. With an odd count the last text mapping gets a null
            // value mapping: five entries give the pairs (0,1), (2,3) and (4,null), so three view
            // models.
            for (int i = 0; i < tool.OutputRangeRules.Count; i += 2)
            {
                var textRule = tool.OutputRangeRules[i].Key;
                DataToExcelMapping valueRule = null;
                if (tool.OutputRangeRules.Count > i + 1) valueRule = tool.OutputRangeRules[i + 1].Key;

                RangeRules.Add(new RangeRuleVM(textRule, valueRule, this));
            }
            Tool.OutputRangeRules.CollectionChanged += OutputRangeRules_CollectionChanged;

            PreviewCommand = new LCommand(x => OnPreviewCommand(), x => OnPreviewCommand_CanExecute());
            DebugCommand = new LCommand(x => OnDebugCommand(), x => OnDebugCommand_CanExecute());
        }

        #endregion

        #region Command Stuff

        /// <summary>
        /// Removes the selected rules from the tool, not from the view lists. Each removal raises
        /// the tool collection's CollectionChanged, and the handler drops the matching view model.
        /// The rules are copied into a list first so the loop does not enumerate a lazy query over
        /// view models while they are being removed.
        /// </summary>
        private void OnRemoveRuleCommand()
        {
            if (!OnRemoveRuleCommand_CanExecute()) return;
            switch (selectedExpanderIndex)
            {
                // Write Rules
                case 0:
                    foreach (var rule in SelectedWriteRules.Select(x => x.Rule).ToList())
                    {
                        // A nested rule is removed from its parent node. Only top-level rules sit
                        // directly in InputRules.
                        if (rule.Parent != null) rule.Parent.RemoveChildNode(rule);
                        else this.Tool.InputRules.RemoveWhere(x => x == rule);
                    }
                    break;

                // Exceltable to parameter rules
                case 1:
                    foreach (var rule in SelectedParameterRules.Select(x => x.Rule).ToList())
                    {
                        Tool.OutputRules.Remove(rule);
                    }
                    break;

                // Filter Rules
                case 2:
                    foreach (var rule in SelectedFilteredRules.Select(x => x.Rule).ToList())
                    {
                        Tool.OutputRules.Remove(rule);
                    }
                    break;
                // Range Rules
                case 3:
                    foreach (var ruleVM in SelectedRangeRules.ToList())
                    {
                        // Both entries of the pair are removed so that the remaining entries keep
                        // the text-at-even, value-at-odd pairing. The first removal already drops
                        // the RangeRuleVM, because the handler matches either mapping.
                        Tool.OutputRangeRules.RemoveFirst(x => x.Key == ruleVM.ValueRange.Mapping);
                        Tool.OutputRangeRules.RemoveFirst(x => x.Key == ruleVM.TextRange.Mapping);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Remove needs a non-empty selection in the list of the open expander. With no expander
        /// open (-1) it is disabled.
        /// </summary>
        private bool OnRemoveRuleCommand_CanExecute()
        {
            switch (selectedExpanderIndex)
            {
                // Write Rules
                case 0:
                    return SelectedWriteRules.Count > 0;
                // Exceltable to parameter and filter rules
                case 1:
                    return SelectedParameterRules.Count > 0;
                case 2:
                    return SelectedFilteredRules.Count > 0;
                case 3:
                    return SelectedRangeRules.Count > 0;
                default:
                    return false;
            }
        }

        private void OnAddRuleCommand()
        {
            if (!this.OnAddRuleCommand_CanExecute()) return;
            switch (SelectedExpanderIndex)
            {
                case 0:
                    this.AddWriteRule();
                    break;

                case 1:
                    this.AddParameterRule();
                    break;

                case 2:
                    this.AddFilteredRule();
                    break;

                case 3:
                    this.AddRangeRule();
                    break;

                default:
                    break;
            }
        }
        /// <summary>
        /// Write rules allow at most one selected rule, because AddWriteRule uses a single selected
        /// rule as the parent of the new node. The other lists can always add.
        /// </summary>
        private bool OnAddRuleCommand_CanExecute()
        {
            switch (this.SelectedExpanderIndex)
            {
                case 0:
                    return this.SelectedWriteRules.Count <= 1;

                case 1:
                case 2:
                case 3:
                    return true;

                default:
                    return false;
            }
        }
        /// <summary>
        /// Adds new write rule
        /// </summary>
        private void AddWriteRule()
        {
            // With one rule selected, the new node becomes its child. With no selection it becomes
            // a top-level rule.
            var selectedRule = SelectedWriteRules.FirstOrDefault();
            ExcelMappingNode currParent = null;
            if (selectedRule != null)
            {
                // Expanding the parent makes the new child visible before it is selected and
                // brought into view.
                selectedRule.IsExpanded = true;
                currParent = selectedRule.Rule;
            }

            // Only a top-level node is added to InputRules here. A child node is not added to
            // InputRules, and its view model is looked up in the selected rule's Rules.
            var newRule = ExcelMappingNode.Default_Rule(currParent);
            if (currParent == null) Tool.InputRules.Add(newRule);

            // Clears the selection through the whole tree, nested rules included, so that only the
            // new rule ends up selected.
            DeselectAll(WriteRules);
            ExcelMappingRuleVM newVM = null;
            // The view model exists already because the CollectionChanged handler runs during the
            // Add above. The null check covers a node that produced no view model in the searched
            // list.
            if (selectedRule != null) newVM = selectedRule.Rules.FirstOrDefault(x => x.Rule == newRule);
            else newVM = WriteRules.FirstOrDefault(x => x.Rule == newRule);
            if (newVM != null)
            {
                newVM.IsSelected = true;
                newVM.BringIntoView();
                newVM.IsEditing = true;
            }
        }
        /// <summary>
        /// Adds new parameter rule
        /// </summary>
        private void AddParameterRule()
        {
            // Adding to OutputRules makes OutputRules_CollectionChanged create the view model at
            // once. The handler puts it in ParameterRules or FilteredRules depending on
            // UnmapByFilter, so the lookup below finds it only if it landed in ParameterRules.
            var newRule = ExcelUnmappingRule.Default_TargetRule(null);
            Tool.OutputRules.Add(newRule);

            ParameterRules.ForEach(x => x.IsSelected = false);
            var newVM = ParameterRules.FirstOrDefault(x => x.Rule == newRule);
            if (newVM != null)
            {
                newVM.IsSelected = true;
                newVM.BringIntoView();
                newVM.IsEditing = true;
            }
        }
        /// <summary>
        /// Adds new filter rule
        /// </summary>
        private void AddFilteredRule()
        {
            // Same flow as AddParameterRule, but the view model is looked up in FilteredRules.
            var newRule = ExcelUnmappingRule.Default_FilterRule();
            Tool.OutputRules.Add(newRule);

            FilteredRules.ForEach(x => x.IsSelected = false);
            var newVM = FilteredRules.FirstOrDefault(x => x.Rule == newRule);
            if (newVM != null)
            {
                newVM.IsSelected = true;
                newVM.BringIntoView();
                newVM.IsEditing = true;
            }
        }
        /// <summary>
        /// Add new range rule
        /// </summary>
        private void AddRangeRule()
        {
            // A range rule consists of two mappings: a text mapping stored with typeof(string) and
            // a value mapping stored with typeof(double).
            var newTextRule = DataToExcelMapping.CreateEmpty(SIMULTAN.Lang.CM_RANGERULE_DEFAULT_NAME, new System.Windows.Media.Media3D.Point4D(1, 1, 1, 1));
            var newValueRule = DataToExcelMapping.CreateEmpty(SIMULTAN.Lang.CM_RANGERULE_DEFAULT_NAME, new System.Windows.Media.Media3D.Point4D(1, 1, 1, 1));

            // The text entry must be added first. Its add lands on an even index and creates
            // nothing; the value add lands on the next odd index, and the handler pairs it with
            // the entry before it. With two existing entries, the text goes to index 2 and the
            // value to index 3, giving the view model (2,3).
            Tool.OutputRangeRules.Add(new KeyValuePair<DataToExcelMapping, Type>(newTextRule, typeof(string)));
            Tool.OutputRangeRules.Add(new KeyValuePair<DataToExcelMapping, Type>(newValueRule, typeof(double)));

            RangeRules.ForEach(x => x.IsSelected = false);
            var newVM = RangeRules.FirstOrDefault(x => x.TextRange.Mapping == newTextRule);
            if (newVM != null)
            {
                newVM.IsSelected = true;
                newVM.BringIntoView();
            }
        }

        /// <summary>
        /// Relies on the CanExecute condition that exactly one write rule is selected, so First()
        /// has an element. The user picks a component; when none comes back, no preview window
        /// opens.
        /// </summary>
        private void OnPreviewCommand()
        {
            var firstRuleInRuleVM = SelectedWriteRules.First();
            IComponentSelectionService service = this.ServiceProvider.GetService<IComponentSelectionService>();

            var previewComp = service.SelectComponent(null, null, null);

            if (previewComp != null)
            {
                var preview = new ExcelToolPreviewWindow(new ExcelToolPreviewWindowVM(Tool, ServiceProvider) { SelectedRule = firstRuleInRuleVM.Rule, SelectedComponent = previewComp });
                preview.Show();
            }
        }
        /// <summary>
        /// Both counts must be 1. WriteRules.Count only counts top-level view models, so a
        /// selection of only a nested rule (top-level count zero) disables preview and debug.
        /// </summary>
        private bool OnPreviewCommand_CanExecute() => (SelectedExpanderIndex == 0) && WriteRules.Count(x => x.IsSelected) == 1 && SelectedWriteRules.Count == 1;

        /// <summary>
        /// Same flow as preview, but it opens the debugging window for the selected rule and the
        /// chosen component.
        /// </summary>
        private void OnDebugCommand()
        {
            var firstRuleInRuleVM = SelectedWriteRules.First();

            IComponentSelectionService service = this.ServiceProvider.GetService<IComponentSelectionService>();
            var debugComp = service.SelectComponent(null, null, null);

            if (debugComp != null)
            {
                var debugWindow = new ExcelRuleDebuggingWindow(Tool, firstRuleInRuleVM.Rule, debugComp);
                debugWindow.Show();
            }
        }
        private bool OnDebugCommand_CanExecute() => (SelectedExpanderIndex == 0) && WriteRules.Count(x => x.IsSelected) == 1 && SelectedWriteRules.Count == 1; 
        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the collection changed event of the tool's output rules
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Collection changed event args</param>
        private void OutputRules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled. Any other action, such as Reset, Replace or Move,
            // throws NotSupportedException.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:

                    // Each new rule goes to FilteredRules or ParameterRules according to
                    // UnmapByFilter. The two lists are appended to, so their order can differ from
                    // OutputRules.
                    foreach (var rule in e.NewItems.Cast<ExcelUnmappingRule>())
                    {
                        if (rule.UnmapByFilter)
                            FilteredRules.Add(new FilteredRuleVM(rule, this));
                        else
                            ParameterRules.Add(new ParameterRuleVM(rule, this, ServiceProvider));
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:

                    // The list to remove from is chosen by UnmapByFilter at the time of removal.
                    foreach (ExcelUnmappingRule rule in e.OldItems)
                    {
                        if (rule.UnmapByFilter)
                            FilteredRules.RemoveFirst(x => x.Rule == rule);
                        else
                            ParameterRules.RemoveFirst(x => x.Rule == rule);
                    }

                    break;

                default:
                    throw new NotSupportedException("Operation not supported");
            }
            NotifyPropertyChanged(nameof(HasParameterRules));
            NotifyPropertyChanged(nameof(HasFilteredRules));
        }
        /// <summary>
        /// Handles the collection changed event of the write rule collection
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Collection changed event args</param>
        private void WriteRules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // The view list is offset by one from InputRules: a node added at tool index 3
                    // is inserted at WriteRules index 2.
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        WriteRules.Insert(i + e.NewStartingIndex - 1, new ExcelMappingRuleVM((ExcelMappingNode)e.NewItems[i], null, this));
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        // Each removed view model is disposed before it leaves the list. All
                        // removed items share the same starting index, because each RemoveAt
                        // shifts the next one into that position.
                        WriteRules[e.OldStartingIndex - 1].Dispose();
                        WriteRules.RemoveAt(e.OldStartingIndex - 1);
                    }
                    break;

                case NotifyCollectionChangedAction.Move:
                    // Moves use the same one-position offset as adds and removes.
                    WriteRules.Move(e.OldStartingIndex - 1, e.NewStartingIndex - 1);
                    break;

                default:
                    throw new NotSupportedException("Operation not supported");
            }
            NotifyPropertyChanged(nameof(HasWriteRules));
        }
        /// <summary>
        /// Handles the collection changed event of the tool's output range rules
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Collection changed event args</param>
        private void OutputRangeRules_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // A view model is created only when an odd index is added, pairing it with the
                    // entry before it. An even-index add alone creates nothing until its partner
                    // follows.
                    for (int i = e.NewStartingIndex; i < e.NewStartingIndex + e.NewItems.Count; i++)
                    {
                        if (i % 2 == 1)
                            RangeRules.Add(new RangeRuleVM(Tool.OutputRangeRules[i - 1].Key, Tool.OutputRangeRules[i].Key, this));
                    }

                    break;

                case NotifyCollectionChangedAction.Remove:

                    // Drops the view model whose text or value mapping is the removed key, so
                    // removing either half of a pair removes the pair's view model.
                    foreach (KeyValuePair<DataToExcelMapping, Type> kvp in e.OldItems)
                        RangeRules.RemoveFirst(x => x.TextRange.Mapping == kvp.Key || x.ValueRange.Mapping == kvp.Key);

                    break;

                default:
                    throw new NotSupportedException("Operation not supported");
            }
            NotifyPropertyChanged(nameof(HasRangeRules));
        }
        #endregion



        /// <summary>
        /// Collects the selection through AddSelection on each top-level view model, builds one
        /// property group for it, shows that group, and disposes the previously shown write rule
        /// group.
        /// </summary>
        public void OnWriteRuleSelectionChanged()
        {
            List<ExcelMappingRuleVM> selectedRules = new List<ExcelMappingRuleVM>();
            foreach (var rule in WriteRules)
            {
                rule.AddSelection(selectedRules);
            }
            this.SelectedWriteRules = selectedRules;
            List<PropertyItemsGroup> temp = new List<PropertyItemsGroup>();

            if (selectedRules.Count > 0)
            {
                var mappingVMs = selectedRules.Select(x => new ExcelMappingRulePropertyVM(x.Rule));

                string groupName = null;

                // One selected rule gives a title with its NodeName; several give a title with the
                // count, for example three rules produce the multiple title formatted with 3.
                if (selectedRules.Count == 1)
                    groupName = string.Format(SIMULTAN.Lang.CM_PROP_RULE_TITLE_SINGLE, selectedRules[0].Rule.NodeName);
                else
                    groupName = string.Format(SIMULTAN.Lang.CM_PROP_RULE_TITLE_MULTIPLE, selectedRules.Count);
                temp.Add(new PropertyItemsGroup(groupName, "excelrulegroup", mappingVMs));
            }

            // The new groups are shown before the old ones are disposed, so the view never holds
            // disposed groups.
            this.PropertyGroups = temp;
            // Dispose stuff
            this.lastWriteRuleProperties?.ForEach(x => x.Dispose());
            // Kept per list so that OnExpanderChanged can show them again without rebuilding.
            this.lastWriteRuleProperties = temp;

            ((LCommand)this.AddRuleCommand).RaiseExecuteChanged();
            ((LCommand)this.RemoveRulesCommand).RaiseExecuteChanged();
            ((LCommand)PreviewCommand).RaiseExecuteChanged();
            ((LCommand)DebugCommand).RaiseExecuteChanged();

            // Lets every top-level view model react after SelectedWriteRules and the command
            // states are updated.
            WriteRules.ForEach(x => x.OnSelectionChanged());

        }
        /// <summary>
        /// Same pattern as OnWriteRuleSelectionChanged for ParameterRules, using only the
        /// IsSelected flags of the flat list. Preview and debug are not raised because they only
        /// depend on write rules.
        /// </summary>
        public void OnParameterRuleSelectionChanged()
        {
            List<ParameterRuleVM> selectedRules = ParameterRules.Where(x => x.IsSelected).ToList();
            this.SelectedParameterRules = selectedRules;
            List<PropertyItemsGroup> temp = new List<PropertyItemsGroup>();
            if (selectedRules.Count > 0)
            {
                var mappingVMs = selectedRules.Select(x => new ParameterRulePropertyVM(x.Rule));

                string groupName = null;

                if (selectedRules.Count == 1)
                    groupName = string.Format(SIMULTAN.Lang.CM_PROP_PARAMRULE_TITLE_SINGLE, selectedRules[0].Rule.NodeName);
                else
                    groupName = string.Format(SIMULTAN.Lang.CM_PROP_PARAMRULE_TITLE_MULTIPLE, selectedRules.Count);
                temp.Add(new PropertyItemsGroup(groupName, "paramrulegroup", mappingVMs));
            }
            this.PropertyGroups = temp;
            // Dispose stuff
            this.lastParameterRuleProperties?.ForEach(x => x.Dispose());
            this.lastParameterRuleProperties = temp;

            ((LCommand)this.AddRuleCommand).RaiseExecuteChanged();
            ((LCommand)this.RemoveRulesCommand).RaiseExecuteChanged();
        }
        /// <summary>
        /// Filtered rules reuse ParameterRulePropertyVM and the parameter rule titles.
        /// </summary>
        public void OnFilteredRuleSelectionChanged()
        {
            SelectedFilteredRules = FilteredRules.Where(x => x.IsSelected).ToList();
            List<PropertyItemsGroup> temp = new List<PropertyItemsGroup>();
            if (SelectedFilteredRules.Count > 0)
            {
                var mappingVMs = SelectedFilteredRules.Select(x => new ParameterRulePropertyVM(x.Rule));

                string groupName = null;

                if (SelectedFilteredRules.Count == 1)
                    groupName = string.Format(SIMULTAN.Lang.CM_PROP_PARAMRULE_TITLE_SINGLE, SelectedFilteredRules[0].Rule.NodeName);
                else
                    groupName = string.Format(SIMULTAN.Lang.CM_PROP_PARAMRULE_TITLE_MULTIPLE, SelectedFilteredRules.Count);
                temp.Add(new PropertyItemsGroup(groupName, "paramrulegroup", mappingVMs));
            }
            this.PropertyGroups = temp;
            // Dispose stuff
            this.lastFilteredRuleProperties?.ForEach(x => x.Dispose());
            this.lastFilteredRuleProperties = temp;

            ((LCommand)this.AddRuleCommand).RaiseExecuteChanged();
            ((LCommand)this.RemoveRulesCommand).RaiseExecuteChanged();
        }
        /// <summary>
        /// The range group is built from each pair's text and value mappings. A single selection is
        /// titled with the text range's SheetName.
        /// </summary>
        public void OnRangeRuleSelectionChanged()
        {
            SelectedRangeRules = RangeRules.Where(x => x.IsSelected).ToList();
            List<PropertyItemsGroup> temp = new List<PropertyItemsGroup>();

            if (SelectedRangeRules.Count > 0)
            {
                var mappingVMs = SelectedRangeRules.Select(x => new RangeRulePropertyVM(x.TextRange.Mapping, x.ValueRange.Mapping));

                string groupName = null;

                if (SelectedRangeRules.Count == 1)
                    groupName = string.Format(SIMULTAN.Lang.CM_PROP_PARAMRULE_TITLE_SINGLE, SelectedRangeRules[0].TextRange.SheetName);
                else
                    groupName = string.Format(SIMULTAN.Lang.CM_PROP_PARAMRULE_TITLE_MULTIPLE, SelectedRangeRules.Count);

                temp.Add(new PropertyItemsGroup(groupName, "paramrulegroup", mappingVMs));
            }
            this.PropertyGroups = temp;
            // Dispose stuff
            this.lastRangeRuleProperties?.ForEach(x => x.Dispose());
            this.lastRangeRuleProperties = temp;

            ((LCommand)this.AddRuleCommand).RaiseExecuteChanged();
            ((LCommand)this.RemoveRulesCommand).RaiseExecuteChanged();
        }

        /// <summary>
        /// The property groups last built for each list, shown again when its expander opens and
        /// disposed when replaced or when the widget closes.
        /// </summary>
        IReadOnlyCollection<PropertyItemsGroup> lastParameterRuleProperties;
        IReadOnlyCollection<PropertyItemsGroup> lastWriteRuleProperties;
        IReadOnlyCollection<PropertyItemsGroup> lastFilteredRuleProperties;
        IReadOnlyCollection<PropertyItemsGroup> lastRangeRuleProperties;

        /// <summary>
        /// Swaps the property panel to the stored groups of the opened list, or clears it for -1.
        /// Preview and debug are re-evaluated because they depend on expander 0 being open.
        /// </summary>
        public void OnExpanderChanged(int index)
        {
            switch (index)
            {
                case 0: // WriteRules
                    this.PropertyGroups = lastWriteRuleProperties;
                    break;
                case 1: // ParameterRules
                    this.PropertyGroups = lastParameterRuleProperties;
                    break;
                case 2: // FilteredRules
                    this.PropertyGroups = lastFilteredRuleProperties;
                    break;
                case 3: // Range
                    this.PropertyGroups = lastRangeRuleProperties;
                    break;
                case -1: // unexpanded
                    this.PropertyGroups = null;
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(index));
            }
            ((LCommand)PreviewCommand).RaiseExecuteChanged();
            ((LCommand)DebugCommand).RaiseExecuteChanged();
        }


        /// <summary>
        /// Recurses into each view model's Rules, so nested write rules at any depth are
        /// deselected.
        /// </summary>
        public void DeselectAll(IEnumerable<ExcelMappingRuleVM> ruleList)
        {
            foreach (var r in ruleList)
            {
                r.IsSelected = false;
                DeselectAll(r.Rules);
            }
        }


        public override void OnClosing()
        {
            // Unsubscribes from OutputRules, InputRules and OutputRangeRules before disposing the
            // view models, so collection events no longer reach disposed items.
            Tool.OutputRules.CollectionChanged -= OutputRules_CollectionChanged;
            Tool.InputRules.CollectionChanged -= WriteRules_CollectionChanged;
            Tool.OutputRangeRules.CollectionChanged -= OutputRangeRules_CollectionChanged;

            // Disposed after the handlers are detached. The property groups follow, then the base
            // class closes.
            this.WriteRules.ForEach(x => x.Dispose());
            this.ParameterRules.ForEach(x => x.Dispose());
            this.FilteredRules.ForEach(x => x.Dispose());
            this.RangeRules.ForEach(x => x.Dispose());

            this.lastParameterRuleProperties?.ForEach(x => x.Dispose());
            this.lastWriteRuleProperties?.ForEach(x => x.Dispose());
            this.lastFilteredRuleProperties?.ForEach(x => x.Dispose());
            this.lastRangeRuleProperties?.ForEach(x => x.Dispose());

            base.OnClosing();
        }
    }
}
