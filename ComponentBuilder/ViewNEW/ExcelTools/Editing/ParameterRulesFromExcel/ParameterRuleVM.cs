using SIMULTAN.UI.Controls;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using ParameterStructure.EXCEL;
using ComponentBuilder.ViewNEW.Components.Filter;
using ParameterStructure.Component;
using SIMULTAN.UI;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using ParameterStructure.Parameter;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.ParameterRulesFromExcel
{
    /// <summary>
    /// VM wrapper for <see cref="ExcelUnmappingRule"/>
    /// </summary>
    public class ParameterRuleVM : BaseTreeViewItemVM, IDisposable
    {
        private static Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ExcelUnmappingRule.NodeName), new List<string>() { nameof(Name) } },
            { nameof(ExcelUnmappingRule.TargetParameter), new List<string>() { nameof(TargetParameter) } },
        };

        private ExcelToolsEditWidgetVM controlVM;
        private bool isDisposed = false;

        /// <summary>
        /// The rule that is wrapped by this VM
        /// </summary>
        public ExcelUnmappingRule Rule { get; }

        /// <summary>
        /// The name of the rule
        /// </summary>
        public string Name { get => Rule.NodeName;  set => Rule.NodeName = value; }

        /// <summary>
        /// The connected parameter
        /// </summary>
        public Parameter TargetParameter { get => Rule.TargetParameter; set => this.Rule.TargetParameter = value; }

        /// <summary>
        /// Service provider for the parameter picker
        /// </summary>
        public IServicesProvider ServiceProvider { get; set; }

        /// <summary>
        /// Filter for the parameter picker
        /// </summary>
        public IFilter<Parameter> PickFilter => new ParameterPropagationFilter(InfoFlow.Output | InfoFlow.Input);

        /// <summary>
        /// The command to remove this rule from the project
        /// </summary>
        public ICommand RemoveRuleCommand { get { return this.controlVM.RemoveRulesCommand; } }

        /// <summary>
        /// The command to duplicate this rule
        /// </summary>
        public ICommand DuplicateCommand { get; }

        /// <summary>
        /// Creates a new instance of <see cref="ParameterRuleVM"/>
        /// </summary>
        /// <param name="rule">The rule to wrap</param>
        /// <param name="controlVM">The affiliated EditWidget VM</param>
        /// <param name="serviceProvider">A service provider</param>
        public ParameterRuleVM(ExcelUnmappingRule rule, ExcelToolsEditWidgetVM controlVM, IServicesProvider serviceProvider)
        {
            if (rule == null) throw new ArgumentNullException(nameof(rule));
            // Only rules with UnmapByFilter set to false can be wrapped; filter-based rules are
            // rejected.
            if (rule.UnmapByFilter) throw new ArgumentException($"{nameof(rule)}.{nameof(rule.UnmapByFilter)} has to be False");

            this.controlVM = controlVM;
            this.ServiceProvider = serviceProvider;
            this.Rule = rule;
            this.Rule.PropertyChanged += this.Rule_PropertyChanged;
            this.DuplicateCommand = new LCommand((x) => this.OnDuplicateCommand(), (x) => this.OnDuplicateCommand_CanExecute());
        }

        private void OnDuplicateCommand()
        {
            var copies = new List<ExcelUnmappingRule>();
            // ToList takes a snapshot, so adding copies to OutputRules cannot change the
            // collection being iterated.
            foreach (var oldRule in this.controlVM.SelectedParameterRules.ToList())
            {
                // The copy constructor creates an independent rule that is added to the tool's
                // output.
                var copy = new ExcelUnmappingRule(oldRule.Rule); //Copy ctor
                this.controlVM.Tool.OutputRules.Add(copy);
                copies.Add(copy);
            }

            //Select the new rules
            this.controlVM.ParameterRules.ForEach(x => x.IsSelected = false);
            bool first = true;
            foreach (var newRule in copies)
            {
                // The new VM is found by reference. If the widget has not created a VM for the
                // copy, the copy stays unselected.
                var newRuleVm = this.controlVM.ParameterRules.FirstOrDefault(x => x.Rule == newRule);
                if (newRuleVm != null)
                {
                    newRuleVm.IsSelected = true;
                    if (first)
                    {
                        newRuleVm.BringIntoView();
                        // Only the first copy is scrolled into view and put into rename mode.
                        newRuleVm.IsEditing = true;
                        first = false;
                    }
                }
            }
        }

        private bool OnDuplicateCommand_CanExecute()
        {
            return this.controlVM.SelectedParameterRules.Count > 0;
        }

        private void Rule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> affectedProperties))
                affectedProperties.ForEach(x => this.NotifyPropertyChanged(x));
        }

        #region Dispose
        public void Dispose()
        {
            if (!this.isDisposed)
            {
                this.Rule.PropertyChanged -= this.Rule_PropertyChanged;
                this.isDisposed = true;
            }
        }
        #endregion
    }
}
