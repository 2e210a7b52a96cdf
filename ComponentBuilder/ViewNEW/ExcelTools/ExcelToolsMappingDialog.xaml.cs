/*
 * Shows a modal dialog where components in the affected set, and their subcomponents, get an Excel
 * mapping rule from the given tool. The constructor asks the tool for display entries, and the
 * same reload (GetMappings, then InputMap, then a warning if entries were cut off) runs again
 * after every change. Control wiring waits for Loaded, and the rule choices are written back to
 * the components only when the dialog closes with an OK result. Clearing and copying act on the
 * components at once. Level limits and the search filter are kept as fields shared by all reloads,
 * and the found-element limit is static.
 */
using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.Mapping;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Component = ParameterStructure.Component.Component;
using StringComparer = SIMULTAN.UI.Controls.StringComparer;

namespace ComponentBuilder.ViewNEW.ExcelTools
{
    /// <summary>
    /// Interaction logic for ExcelToolsMappingDialog.xaml
    /// </summary>
    public partial class ExcelToolsMappingDialog : DTOkCancelDialog
    {
        /// <summary>
        /// Source of the rules, the level limits and the mappings; its MaxLevel and MaxRefLevel are
        /// also written back from the level text boxes.
        /// </summary>
        private ExcelTool tool;

        /// <summary>
        /// Entries from the latest GetMappings call; paths for the add and remove calls are
        /// computed against this list, and search highlighting is applied to its items.
        /// </summary>
        private List<Component2ExcelMappingDisplay> input_map;

        /// <summary>
        /// These two defaults are overwritten from the tool in the constructor and afterwards
        /// follow the level text boxes, so every reload uses the current limits.
        /// </summary>
        private int max_admissible_level = 8;
        private int max_admissible_ref_level = 2;
        /// <summary>
        /// How many levels below the selected component are compared when copying a mapping; it
        /// stays 3 until the matching-levels text box parses a new integer.
        /// </summary>
        private int max_matching_levels = 3;

        /// <summary>
        /// Current search text; searches with fewer than 3 characters are ignored.
        /// </summary>
        private string search_key = "";

        private IServicesProvider servicesProvider;

        /// <summary>
        /// Static, so the limit picked with the toggle buttons carries over to later dialogs in the
        /// same process; long.MaxValue stands for the All option.
        /// </summary>
        private static long MAX_NR_FOUND_ELEMENTS = 10000;

        public List<Component> AffectedComponents { get; }
        /// <summary>
        /// Setting this also refreshes the list view: a new list object is handed to ItemsSource,
        /// so the view rebuilds even if the same list instance is passed in.
        /// </summary>
        public List<Component2ExcelMappingDisplay> InputMap
        {
            get => input_map;
            private set
            {
                input_map = value;
                lv_mappings.ItemsSource = new List<Component2ExcelMappingDisplay>(input_map);
            }
        }

        /// <summary>
        /// Filled when mappings are applied on OK: one pair per entry whose chosen rule is a real
        /// rule, in list order. Entries set to the no-rule choice are left out.
        /// </summary>
        public List<KeyValuePair<Component, ExcelMappingNode>> OutputMap { get; private set; }

        /// <summary>
        /// The rules each entry can be mapped to: the root rules of the tool, the first of which stands for "no rule"
        /// </summary>
        public IEnumerable<ExcelMappingNode> AvailableRules => this.tool.InputRules;

        /// <summary>
        /// Loads the entries right away, so the list is filled before the window shows. If
        /// GetMappings reports that entries were removed because the limit was reached, a warning
        /// with that limit is shown.
        /// </summary>
        public ExcelToolsMappingDialog(ExcelTool tool, List<Component> affectedComponents, IServicesProvider servicesProvider) :
            base()
        {
            if (tool == null) { throw new ArgumentNullException(String.Format("{0} may not be null", nameof(tool))); }
            if (affectedComponents == null) { throw new ArgumentNullException(String.Format("{0} may not be null", nameof(affectedComponents))); }

            this.tool = tool;
            this.max_admissible_level = this.tool.MaxLevel;
            this.max_admissible_ref_level = this.tool.MaxRefLevel;
            this.AffectedComponents = affectedComponents;
            this.Title = String.Format(Lang.CM_EXCELMAP_TITLE, this.tool.Name);

            // The event handlers are attached after InitializeComponent because InitControls, run
            // from Loaded, needs the named controls to exist.
            this.InitializeComponent();
            this.Loaded += this.ExcelToolMappingWindow_Loaded;
            this.Closing += this.ExcelToolMappingWindow_Closing;
            this.servicesProvider = servicesProvider;

            var (mappings, removed) = this.tool.GetMappings(this.AffectedComponents, this.tool.MaxLevel, this.tool.MaxRefLevel, MAX_NR_FOUND_ELEMENTS);

            this.InputMap = mappings;
            if (removed) { this.servicesProvider.GetService<IMessageService>()?.ShowMessage(String.Format(Lang.CM_EXCELMAP_MAPPING_TIMEOUT, MAX_NR_FOUND_ELEMENTS), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, Lang.CM_WARNING); }
        }


        /// <summary>
        /// Each initial text box value is set before its ValueChanged handler is attached, so
        /// filling in the tool's levels does not trigger a reload during setup.
        /// </summary>
        private void InitControls()
        {
            this.btn_clear.Command = new LCommand((x) => { this.ClearAllMappings(); });
            // The copy button is enabled only while a list entry is selected, because copying uses
            // the selected entry as the template.
            this.btn_copy_from_example.Command = new WinUtils.RelayCommand((x) => { this.CopyMappingsFromSelection(); }, (x) => this.lv_mappings.SelectedItem != null);
            this.txt_max_nr_levels.Value = this.tool.MaxLevel.ToString();
            this.txt_max_nr_levels.ValueChanged += this.Txt_max_nr_levels_ValueChanged;
            this.txt_max_nr_ref_levels.Value = this.tool.MaxRefLevel.ToString();
            this.txt_max_nr_ref_levels.ValueChanged += this.Txt_max_nr_ref_levels_ValueChanged;
            this.chb_multiple.IsChecked = false;
            this.txt_max_matching_levels.ValueChanged += this.Txt_max_matching_levels_ValueChanged;
            this.txt_search_term.ValueChanged += this.Txt_search_term_ValueChanged;

            this.InitMaxNrFoundElementControls();
        }

        /// <summary>
        /// Checks the toggle button that matches the current static limit, with any unlisted value,
        /// such as long.MaxValue, falling to All. It then gives each button a command that sets the
        /// limit and keeps exactly one button checked. A new limit does not reload the list; it
        /// takes effect at the next GetMappings call.
        /// </summary>
        private void InitMaxNrFoundElementControls()
        {
            switch (MAX_NR_FOUND_ELEMENTS)
            {
                case 10000:
                    this.btn_10K.IsChecked = true;
                    this.btn_50K.IsChecked = false;
                    this.btn_100K.IsChecked = false;
                    this.btn_500K.IsChecked = false;
                    this.btn_1M.IsChecked = false;
                    this.btn_All.IsChecked = false;
                    break;
                case 50000:
                    this.btn_10K.IsChecked = false;
                    this.btn_50K.IsChecked = true;
                    this.btn_100K.IsChecked = false;
                    this.btn_500K.IsChecked = false;
                    this.btn_1M.IsChecked = false;
                    this.btn_All.IsChecked = false;
                    break;
                case 100000:
                    this.btn_10K.IsChecked = false;
                    this.btn_50K.IsChecked = false;
                    this.btn_100K.IsChecked = true;
                    this.btn_500K.IsChecked = false;
                    this.btn_1M.IsChecked = false;
                    this.btn_All.IsChecked = false;
                    break;
                case 500000:
                    this.btn_10K.IsChecked = false;
                    this.btn_50K.IsChecked = false;
                    this.btn_100K.IsChecked = false;
                    this.btn_500K.IsChecked = true;
                    this.btn_1M.IsChecked = false;
                    this.btn_All.IsChecked = false;
                    break;
                case 1000000:
                    this.btn_10K.IsChecked = false;
                    this.btn_50K.IsChecked = false;
                    this.btn_100K.IsChecked = false;
                    this.btn_500K.IsChecked = false;
                    this.btn_1M.IsChecked = true;
                    this.btn_All.IsChecked = false;
                    break;
                default:
                    this.btn_10K.IsChecked = false;
                    this.btn_50K.IsChecked = false;
                    this.btn_100K.IsChecked = false;
                    this.btn_500K.IsChecked = false;
                    this.btn_1M.IsChecked = false;
                    this.btn_All.IsChecked = true;
                    break;
            }

            this.btn_10K.Command = new LCommand((x) => {
                MAX_NR_FOUND_ELEMENTS = 10000;

                this.btn_10K.IsChecked = true;
                this.btn_50K.IsChecked = false;
                this.btn_100K.IsChecked = false;
                this.btn_500K.IsChecked = false;
                this.btn_1M.IsChecked = false;
                this.btn_All.IsChecked = false;
            });
            this.btn_50K.Command = new LCommand((x) => {
                MAX_NR_FOUND_ELEMENTS = 50000;

                this.btn_10K.IsChecked = false;
                this.btn_50K.IsChecked = true;
                this.btn_100K.IsChecked = false;
                this.btn_500K.IsChecked = false;
                this.btn_1M.IsChecked = false;
                this.btn_All.IsChecked = false;
            });
            this.btn_100K.Command = new LCommand((x) => {
                MAX_NR_FOUND_ELEMENTS = 100000;

                this.btn_10K.IsChecked = false;
                this.btn_50K.IsChecked = false;
                this.btn_100K.IsChecked = true;
                this.btn_500K.IsChecked = false;
                this.btn_1M.IsChecked = false;
                this.btn_All.IsChecked = false;
            });
            this.btn_500K.Command = new LCommand((x) => {
                MAX_NR_FOUND_ELEMENTS = 500000;

                this.btn_10K.IsChecked = false;
                this.btn_50K.IsChecked = false;
                this.btn_100K.IsChecked = false;
                this.btn_500K.IsChecked = true;
                this.btn_1M.IsChecked = false;
                this.btn_All.IsChecked = false;
            });
            this.btn_1M.Command = new LCommand((x) => {
                MAX_NR_FOUND_ELEMENTS = 1000000;

                this.btn_10K.IsChecked = false;
                this.btn_50K.IsChecked = false;
                this.btn_100K.IsChecked = false;
                this.btn_500K.IsChecked = false;
                this.btn_1M.IsChecked = true;
                this.btn_All.IsChecked = false;
            });
            this.btn_All.Command = new LCommand((x) => {
                MAX_NR_FOUND_ELEMENTS = long.MaxValue;

                this.btn_10K.IsChecked = false;
                this.btn_50K.IsChecked = false;
                this.btn_100K.IsChecked = false;
                this.btn_500K.IsChecked = false;
                this.btn_1M.IsChecked = false;
                this.btn_All.IsChecked = true;
            });
        }

        /// <summary>
        /// Turns each list entry into a component change. An entry with no selection is skipped;
        /// the no-rule choice removes any mapping for that entry's path; a real rule is added and
        /// also recorded in OutputMap. Runs from Closing only when the dialog result is true.
        /// </summary>
        [Obsolete("Done by the ExcelToolExecutor")]
        private void ApplyMappings()
        {
            this.OutputMap = new List<KeyValuePair<Component, ExcelMappingNode>>();
            if (this.lv_mappings == null) { return; }

            // The list view's items are copies of the input_map entries, so GetPath can find each
            // one in input_map.
            foreach (var item in this.lv_mappings.Items)
            {
                Component2ExcelMappingDisplay mapping = item as Component2ExcelMappingDisplay;
                if (mapping != null)
                {
                    if (mapping.SelectedRule != null)
                    {
                        if (ExcelMappingNode.IsNothing(mapping.SelectedRule))
                        {
                            //Clear if a mapping exists
                            if (this.tool != null)
                            {
                                var path = Component2ExcelMappingDisplay.GetPath(this.input_map, mapping);
                                ParameterStructure.Algorithms.Component.ComponentMapping.RemoveComponent2ExcelMappingRule(mapping.MappedComponent, path, this.tool);
                            }
                        }
                        else
                        {
                            //set the selected rule in the component -> ExcelMapping
                            if (this.tool != null)
                            {
                                var path = Component2ExcelMappingDisplay.GetPath(this.input_map, mapping);
                                ParameterStructure.Algorithms.Component.ComponentMapping.AddComponent2ExcelMappingRule(mapping.MappedComponent, path, this.tool, mapping.SelectedRule, true);
                            }
                            this.OutputMap.Add(new KeyValuePair<Component, ExcelMappingNode>(mapping.MappedComponent, mapping.SelectedRule));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the tool's rule from the component of every listed entry, resets OutputMap to
        /// empty, and then reloads so the list shows the cleared state.
        /// </summary>
        private void ClearAllMappings()
        {
            this.OutputMap = new List<KeyValuePair<Component, ExcelMappingNode>>();
            // Without the list view or the tool there is nothing to clear, but OutputMap is still
            // reset first.
            if (this.lv_mappings == null || this.tool == null) { return; }


            foreach (var item in this.lv_mappings.Items)
            {
                Component2ExcelMappingDisplay mapping = item as Component2ExcelMappingDisplay;
                if (mapping != null)
                {
                    //Clear if a mapping exists
                    var path = Component2ExcelMappingDisplay.GetPath(this.input_map, mapping);
                    ParameterStructure.Algorithms.Component.ComponentMapping.RemoveComponent2ExcelMappingRule(mapping.MappedComponent, path, this.tool);
                }
            }

            // The reload uses the current level fields rather than the tool's values; the level
            // handlers keep the two in step.
            var (mappings, removed) = this.tool.GetMappings(this.AffectedComponents, this.max_admissible_level, this.max_admissible_ref_level, MAX_NR_FOUND_ELEMENTS);
            this.InputMap = mappings;
            if (removed) { this.servicesProvider.GetService<IMessageService>()?.ShowMessage(String.Format(Lang.CM_EXCELMAP_MAPPING_TIMEOUT, MAX_NR_FOUND_ELEMENTS), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, Lang.CM_WARNING); }
        }

        /// <summary>
        /// Uses the selected entry as a template. Its component is flattened to a structure, shown
        /// in a tree window, and matched against structures built from every affected component.
        /// The selected rule, or its removal, is then applied to the entries of the matching
        /// components, and the list is reloaded.
        /// </summary>
        private void CopyMappingsFromSelection()
        {
            if (this.lv_mappings == null) { return; }
            if (this.lv_mappings.SelectedItem == null) { return; }
            Component2ExcelMappingDisplay selection = this.lv_mappings.SelectedItem as Component2ExcelMappingDisplay;
            if (selection == null) { return; }

            // Arguments are 0 and max_matching_levels; with the default of 3, the template covers
            // the selected component and the levels compared below it.
            StructureNode input_structure = StructureNode.CreateFromFlattened(selection.MappedComponent, 0, max_matching_levels, null, tool.Name);
            if (input_structure != null)
            {
                // ShowDialog blocks, so the matching below runs only after the tree window is
                // closed.
                new GenericTreeVisWindow() { InputStructure = new List<StructureNode>() { input_structure } }.ShowDialog();

                // Candidate structures are built deeper than the template by the selection's own
                // level. For example, Level 2 with max_matching_levels 3 builds each candidate
                // with a bound of 5.
                List<StructureNode> structures = this.AffectedComponents.Select(x => StructureNode.CreateFromFlattened(x, 0, selection.Level + max_matching_levels, null, tool.Name)).ToList();

                var ret = StructureNode.FindStructureMatchFor(input_structure, structures);
                // With no match, nothing is changed and the list is not reloaded.
                if (ret.Count > 0)
                {
                    List<Component2ExcelMappingDisplay> affected = new List<Component2ExcelMappingDisplay>();
                    // Checked: every entry whose component has the matched ID is affected, since
                    // the same component can show up more than once in the list. Unchecked: only
                    // the first such entry. Distinct then removes repeats caused by several
                    // matches hitting the same entry.
                    if (this.chb_multiple.IsChecked.Value)
                    {
                        //Copy to all
                        affected = ret.SelectMany(x => this.input_map.FindAll(
                            (d) =>
                            {
                                return d.MappedComponent.ID.LocalId == x.IDAsLong;
                            })
                                ).Where(d => d != null).Distinct().ToList();
                    }
                    else
                    {
                        //Copy to one
                        affected = ret.Select(x => this.input_map.FirstOrDefault((d) => { return d.MappedComponent.ID.LocalId == x.IDAsLong; })).Where(d => d != null).Distinct().ToList();
                    }

                    // A template with no selection or the no-rule choice removes the rule from the
                    // targets instead of adding one.
                    if (selection.SelectedRule == null || ExcelMappingNode.IsNothing(selection.SelectedRule))
                    {
                        //clear rules
                        foreach (var aff in affected)
                        {
                            var path = Component2ExcelMappingDisplay.GetPath(this.input_map, aff);
                            ParameterStructure.Algorithms.Component.ComponentMapping.RemoveComponent2ExcelMappingRule(aff.MappedComponent, path, this.tool);
                        }
                    }
                    else
                    {
                        //change selected mapping node (can't be null = nothing)
                        foreach (var aff in affected)
                        {
                            var path = Component2ExcelMappingDisplay.GetPath(this.input_map, aff);
                            ParameterStructure.Algorithms.Component.ComponentMapping.AddComponent2ExcelMappingRule(aff.MappedComponent, path, this.tool, selection.SelectedRule, true);
                        }
                    }

                    // Reload so the list shows the changed mappings on the components.
                    var (mappings, removed) = this.tool.GetMappings(this.AffectedComponents, this.max_admissible_level, this.max_admissible_ref_level, MAX_NR_FOUND_ELEMENTS);
                    this.InputMap = mappings;
                    if (removed) { this.servicesProvider.GetService<IMessageService>()?.ShowMessage(String.Format(Lang.CM_EXCELMAP_MAPPING_TIMEOUT, MAX_NR_FOUND_ELEMENTS), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, Lang.CM_WARNING); }
                }
            }
        }

        private void ExcelToolMappingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitControls();
        }

        /// <summary>
        /// Mappings are written to the components only when the dialog was accepted; cancelling
        /// leaves them as they were, except for clear and copy, which already acted.
        /// </summary>
        private void ExcelToolMappingWindow_Closing(object sender, CancelEventArgs e)
        {
            if (this.WindowDialogResult == true)
            {
                this.ApplyMappings();
            }
        }

        /// <summary>
        /// A text that does not parse as an integer is ignored. A valid value is stored on the tool
        /// and in the field, the entries are reloaded, and the search is run again, because a
        /// reload brings back new entries from GetMappings.
        /// </summary>
        private void Txt_max_nr_levels_ValueChanged(object sender, DTTextBoxBase<string, StringComparer>.ValueChangedEventArgs e)
        {
            DTTextBox textBox = sender as DTTextBox;
            if (textBox == null) { return; }

            int value = 2;
            if (int.TryParse(textBox.Value, out value))
            {
                this.tool.MaxLevel = value;
                this.max_admissible_level = value;

                var (mappings, removed) = this.tool.GetMappings(this.AffectedComponents, this.max_admissible_level, this.max_admissible_ref_level, MAX_NR_FOUND_ELEMENTS);
                this.InputMap = mappings;
                if (removed) { this.servicesProvider.GetService<IMessageService>()?.ShowMessage(String.Format(Lang.CM_EXCELMAP_MAPPING_TIMEOUT, MAX_NR_FOUND_ELEMENTS), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, Lang.CM_WARNING); }

                this.PerformSearch();
            }
        }

        /// <summary>
        /// Same flow as the level handler, but for the reference-level limit: it is stored on the
        /// tool and in the field, the entries are reloaded, and the search is run again.
        /// </summary>
        private void Txt_max_nr_ref_levels_ValueChanged(object sender, DTTextBoxBase<string, StringComparer>.ValueChangedEventArgs e)
        {
            DTTextBox textBox = sender as DTTextBox;
            if (textBox == null) { return; }

            int value = 2;
            if (int.TryParse(textBox.Value, out value))
            {
                this.tool.MaxRefLevel = value;
                this.max_admissible_ref_level = value;

                var (mappings, removed) = this.tool.GetMappings(this.AffectedComponents, this.max_admissible_level, this.max_admissible_ref_level, MAX_NR_FOUND_ELEMENTS);
                this.InputMap = mappings;
                if (removed) { this.servicesProvider.GetService<IMessageService>()?.ShowMessage(String.Format(Lang.CM_EXCELMAP_MAPPING_TIMEOUT, MAX_NR_FOUND_ELEMENTS), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxResult.OK, Lang.CM_WARNING); }

                this.PerformSearch();
            }
        }

        /// <summary>
        /// Only stores the value, which the next copy from the selection uses; it is not written to
        /// the tool and causes no reload.
        /// </summary>
        private void Txt_max_matching_levels_ValueChanged(object sender, DTTextBoxBase<string, StringComparer>.ValueChangedEventArgs e)
        {
            DTTextBox textBox = sender as DTTextBox;
            if (textBox == null) { return; }

            int value = 8;
            if (int.TryParse(textBox.Value, out value))
            {
                this.max_matching_levels = value;
            }
        }

        private void Txt_search_term_ValueChanged(object sender, DTTextBoxBase<string, StringComparer>.ValueChangedEventArgs e)
        {
            DTTextBox textBox = sender as DTTextBox;
            if (textBox == null) { return; }

            this.search_key = textBox.Value;
            this.PerformSearch();
        }

        /// <summary>
        /// Marks entries whose component name or description contains the search text, using a
        /// case-sensitive match, and clears the mark on the rest. A text shorter than 3 characters
        /// returns early and leaves the current marks as they are; for example, "ab" changes
        /// nothing.
        /// </summary>
        private void PerformSearch()
        {
            if (this.search_key.Length < 3)
            {
                return;
            }
            foreach (var c in this.input_map)
            {
                if (c.MappedComponent.Name.Contains(this.search_key) ||
                    c.MappedComponent.Description.Contains(this.search_key))
                {
                    c.IsHiglighted = true;
                }
                else
                {
                    c.IsHiglighted = false;
                }
            }
            // A new list object is handed to ItemsSource so the view rebuilds and shows the
            // changed highlight flags.
            this.lv_mappings.ItemsSource = new List<Component2ExcelMappingDisplay>(this.input_map);
        }
    }
}
