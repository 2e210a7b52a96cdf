/*
 * Presents one Excel unmapping rule as editable properties for a property grid, grouped and
 * ordered by the attributes. Getters read straight from the rule and its ExcelData, setters write
 * back to them, and nothing is cached. The VM subscribes to both objects' change events and
 * translates model property names into the VM property names the grid binds to; Dispose detaches
 * those handlers.
 */
using ParameterStructure.EXCEL;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Media3D;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.ParameterRulesFromExcel
{
    /// <summary>
    /// VM that is used to display a parameter rule and its editors in the PropertyEditor
    /// </summary>
    public class ParameterRulePropertyVM : ViewModelBase
    {
        /// <summary>
        /// Maps ExcelData property names to the VM properties they feed; Range yields two entries
        /// because one Point4D holds both the start (X, Y) and the size (Z, W).
        /// </summary>
        private static readonly Dictionary<string, List<string>> exceldataPropertyTranslation = new Dictionary<string, List<string>>()
        {
            { "SheetName", new List<string>(){ nameof(ParameterRulePropertyVM.SheetName) } },
            { "Range", new List<string>(){ nameof(ParameterRulePropertyVM.RangeStart), nameof(ParameterRulePropertyVM.RangeSize) } },
        };

        /// <summary>
        /// Same translation for the rule itself; other rule properties raise nothing here.
        /// </summary>
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { "NodeName", new List<string>(){ nameof(ParameterRulePropertyVM.Name) } },
            { "TargetPointer", new List<string>(){ nameof(ParameterRulePropertyVM.TargetStart) } },
        };

        private ExcelUnmappingRule rule;

        public ParameterRulePropertyVM(ExcelUnmappingRule rule)
        {
            this.rule = rule;
            // The model holds these handlers and thereby keeps this VM reachable until Dispose
            // removes them.
            this.rule.PropertyChanged += this.Rule_PropertyChanged;
            this.rule.ExcelData.PropertyChanged += this.ExcelData_PropertyChanged;
        }

        [DisplayName("CM_PROP_RULE_NAME")]
        [Category("CM_PROP_PARAMRULE_CATEGORY")]
        [LogicalSortKey("A", "A")]
        public string Name
        {
            get { return rule.NodeName; }
            set { rule.NodeName = value; }
        }

        [DisplayName("CM_PROP_RULE_RANGESTART")]
        [Category("CM_PROP_PARAMRULE_CATEGORY")]
        [EditorTemplate("EditorTemplate_RowColumnIndex", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/ExcelTools/Editing/PropertyEditorTemplates.xaml")]
        [LogicalSortKey("A", "B")]
        public IntIndex2D RangeStart
        {
            // Range coordinates are doubles; the cast truncates any fraction.
            get { return new IntIndex2D((int)this.rule.ExcelData.Range.X, (int)this.rule.ExcelData.Range.Y); }
            // Start is clamped to 1 or more on both axes while the size is kept, e.g. setting (0,
            // 5) over a range (2, 3, 4, 6) gives (1, 5, 4, 6).
            set { this.rule.ExcelData.Range = new Point4D(Math.Max(1, value.X), Math.Max(1, value.Y), this.rule.ExcelData.Range.Z, this.rule.ExcelData.Range.W); }
        }

        [DisplayName("CM_PROP_RULE_RANGESIZE")]
        [Category("CM_PROP_PARAMRULE_CATEGORY")]
        [EditorTemplate("EditorTemplate_RowColumnCount", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/ExcelTools/Editing/PropertyEditorTemplates.xaml")]
        [LogicalSortKey("A", "C")]
        public IntIndex2D RangeSize
        {
            get { return new IntIndex2D((int)rule.ExcelData.Range.Z, (int)rule.ExcelData.Range.W); }
            // The size is written as given; the start is carried over, raised to at least 1.
            set { rule.ExcelData.Range = new Point4D(Math.Max(1, rule.ExcelData.Range.X), Math.Max(1, rule.ExcelData.Range.Y), value.X, value.Y); }
        }

        [DisplayName("CM_PROP_RULE_SHEETNAME")]
        [Category("CM_PROP_PARAMRULE_CATEGORY")]
        [LogicalSortKey("A", "D")]
        public string SheetName
        {
            get { return rule.ExcelData.SheetName; }
            set { rule.ExcelData.SheetName = value; }
        }

        [DisplayName("CM_PROP_RULE_TARGETSTART")]
        [Category("CM_PROP_PARAMRULE_CATEGORY")]
        [EditorTemplate("EditorTemplate_RowColumnIndex", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/ExcelTools/Editing/PropertyEditorTemplates.xaml")]
        [LogicalSortKey("A", "E")]
        public IntIndex2D TargetStart
        {
            get { return new IntIndex2D((int)this.rule.TargetPointer.X, (int)this.rule.TargetPointer.Y); }
            // If the rule raises TargetPointer for this, Rule_PropertyChanged relays it as
            // TargetStart.
            set { this.rule.TargetPointer = new System.Windows.Point(value.X, value.Y); }
        }

        private void ExcelData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Names without an entry are ignored, so only the listed model changes refresh the
            // grid.
            if (exceldataPropertyTranslation.TryGetValue(e.PropertyName, out List<string> affectedProperties))
                affectedProperties.ForEach(x => this.NotifyPropertyChanged(x));
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribes only while the object is not yet marked disposed, then lets the base
            // class finish.
            if (!this.IsDisposed)
            {
                this.rule.PropertyChanged -= this.Rule_PropertyChanged;
                this.rule.ExcelData.PropertyChanged -= this.ExcelData_PropertyChanged;
            }
            base.Dispose(disposing);
        }

        private void Rule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> affectedProperties))
                affectedProperties.ForEach(x => this.NotifyPropertyChanged(x));
        }
    }
}
