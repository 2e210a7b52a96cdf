using ParameterStructure.EXCEL;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.RangeRulesFromExcel
{
    /// <summary>
    /// VM wrapper around <see cref="ValueRangeExcelRule" />
    /// </summary>
    public class RangeRuleVM : BaseTreeViewItemVM, IDisposable
    {
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { "Range", new List<string>(){ nameof(RangeRuleVM.ColumnCount) } },
        };

        private ExcelToolsEditWidgetVM controlVM;
        private bool isDisposed = false;

        /// <summary>
        /// VM for the mapping that represents all text values.
        /// Everything that is NOT a number will be interpreted as text value.
        /// </summary>
        public RangeRuleRangeVM TextRange { get; }

        /// <summary>
        /// VM for the mapping that represents all values.
        /// </summary>
        public RangeRuleRangeVM ValueRange { get; }

        /// <summary>
        /// The command to remove the rule from the project
        /// </summary>
        public ICommand RemoveRuleCommand { get { return this.controlVM.RemoveRulesCommand; } }

        /// <summary>
        /// The command to duplicate this rule
        /// </summary>
        public ICommand DuplicateCommand { get; }

        /// <summary>
        /// The total number of columns
        /// If this is not 2, there are more than one value columns!
        /// </summary>
        public int ColumnCount
        {
            get { return this.TextRange.ColumnCount; }
            set
            {
                // The count is clamped once here so that both ranges receive the same value of at
                // least 1.
                value = Math.Max(1, value);
                this.TextRange.ColumnCount = value;
                this.ValueRange.ColumnCount = value;
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="RangeRuleVM"/>
        /// </summary>
        /// <param name="textMapping">The mapping for all text values</param>
        /// <param name="valueMapping">The mapping for all values</param>
        /// <param name="controlVM">The widget VM that this rule belongs to</param>
        public RangeRuleVM(DataToExcelMapping textMapping, DataToExcelMapping valueMapping, ExcelToolsEditWidgetVM controlVM)
        {
            this.controlVM = controlVM;
            this.TextRange = new RangeRuleRangeVM(textMapping, SIMULTAN.Lang.CM_EXCELEDIT_TEXTRANGE);
            // Only text range changes are forwarded, because ColumnCount is read from the text
            // range.
            this.TextRange.Mapping.PropertyChanged += this.TextRange_PropertyChanged;
            this.ValueRange = new RangeRuleRangeVM(valueMapping, SIMULTAN.Lang.CM_EXCELEDIT_VALUERANGE);
            this.DuplicateCommand = new LCommand((x) => this.OnDuplicateCommand(), (x) => this.OnDuplicateCommand_CanExecute());
        }

        private void TextRange_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> affectedProperties))
                affectedProperties.ForEach(x => this.NotifyPropertyChanged(x));
        }

        #region Dispose
        public void Dispose()
        {
            if (!this.isDisposed)
            {
                this.TextRange.Mapping.PropertyChanged -= this.TextRange_PropertyChanged;
                // The handler is detached from the mapping before the child VMs are disposed. The
                // child VMs hold their own subscriptions.
                this.TextRange.Dispose();
                this.ValueRange.Dispose();
                this.isDisposed = true;
            }
        }
        #endregion

        private void OnDuplicateCommand()
        {
            // New rules are located by position, starting at this count: each copied pair adds one
            // entry at the end of RangeRules.
            int oldCount = controlVM.RangeRules.Count;

            // Text and value mappings are copied from the same selection, so copies[i] and
            // copiesValues[i] belong to the same rule.
            var copies = DataToExcelMapping.Copy(this.controlVM.SelectedRangeRules.Select(x => x.TextRange.Mapping));
            var copiesValues = DataToExcelMapping.Copy(this.controlVM.SelectedRangeRules.Select(x => x.ValueRange.Mapping));

            for (int i = 0; i < copies.Count; i++)
            {
                // Each rule is stored as two consecutive entries: the text mapping typed as
                // string, then the value mapping typed as double. The order of these two Add calls
                // must be kept.
                controlVM.Tool.OutputRangeRules.Add(new KeyValuePair<DataToExcelMapping, Type>(copies[i], typeof(string)));
                controlVM.Tool.OutputRangeRules.Add(new KeyValuePair<DataToExcelMapping, Type>(copiesValues[i], typeof(double)));
            }

            //Select the new rules
            this.controlVM.RangeRules.ForEach(x => x.IsSelected = false);
            bool first = true;
            // Only the first new rule is scrolled into view; all new rules are selected.
            for (int i = oldCount; i < this.controlVM.RangeRules.Count; i++)
            {
                this.controlVM.RangeRules[i].IsSelected = true;
                if (first)
                {
                    controlVM.RangeRules[i].BringIntoView();
                    first = false;
                }
            }
        }

        private bool OnDuplicateCommand_CanExecute()
        {
            return this.controlVM.SelectedRangeRules.Count > 0;
        }
    }
}
