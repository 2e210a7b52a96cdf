using ParameterStructure.EXCEL;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.ComponentModel;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.RulesToExcel
{
    /// <summary>
    /// VM that is used to display a write rule (<see cref="ExcelMappingNode"/>) and its editors in the PropertyEditor
    /// </summary>
    public class ExcelMappingRulePropertyVM : ViewModelBase
    {
        private static readonly Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ExcelMappingNode.NodeName), new List<string>() { nameof(Name) } },
            { nameof(ExcelMappingNode.SheetName), new List<string>() { nameof(SheetName) } },
            { nameof(ExcelMappingNode.Subject), new List<string>() { nameof(Subject) } },
            { nameof(ExcelMappingNode.OffsetFromParent), new List<string>() { nameof(OffsetFromParent) } },
            { nameof(ExcelMappingNode.OffsetBtwApplications), new List<string>() { nameof(OffsetBetweenApplications) } },
            { nameof(ExcelMappingNode.RangeOfValuesPerProperty), new List<string>() { nameof(RangeOfValuesPerProperty) } },
            { nameof(ExcelMappingNode.OrderHorizontally), new List<string>() { nameof(OrderHorizontally) } },
            { nameof(ExcelMappingNode.NodeIsActive), new List<string>() { nameof(IsActive) } },
        };

        private ExcelMappingNode rule;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public ExcelMappingRulePropertyVM(ExcelMappingNode rule)
        {
            this.rule = rule;
            this.rule.PropertyChanged += this.Rule_PropertyChanged;
        }

        /// <summary>
        /// The name of the rule
        /// </summary>
        [DisplayName("CM_PROP_RULE_NAME")]
        [Category("CM_PROP_RULE_TITLE_SINGLE")]
        [LogicalSortKey("A", "A")]
        public string Name
        {
            get { return rule.NodeName; }
            set { rule.NodeName = value; }
        }

        /// <summary>
        /// The sheet the rule writes into
        /// </summary>
        [DisplayName("CM_PROP_RULE_SHEETNAME")]
        [Category("CM_PROP_RULE_TITLE_SINGLE")]
        [LogicalSortKey("A", "B")]
        public string SheetName
        {
            get { return rule.SheetName; }
            set { rule.SheetName = value; }
        }

        /// <summary>
        /// The kind of objects the rule writes
        /// </summary>
        [DisplayName("Subject")]
        [Category("CM_PROP_RULE_TITLE_SINGLE")]
        [LogicalSortKey("A", "C")]
        public MappingSubject Subject
        {
            get { return rule.Subject; }
            set { rule.Subject = value; }
        }

        /// <summary>
        /// The offset (columns, rows) of the first application from the parent's application
        /// </summary>
        [DisplayName("Offset from parent")]
        [Category("CM_PROP_RULE_TITLE_SINGLE")]
        [EditorTemplate("EditorTemplate_RowColumnIndex", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/ExcelTools/Editing/PropertyEditorTemplates.xaml")]
        [LogicalSortKey("A", "D")]
        public IntIndex2D OffsetFromParent
        {
            get { return new IntIndex2D(rule.OffsetFromParentColumns, rule.OffsetFromParentRows); }
            set { rule.OffsetFromParent = new System.Windows.Point(value.X, value.Y); }
        }

        /// <summary>
        /// The offset (columns, rows) between two applications of the rule
        /// </summary>
        [DisplayName("Offset between applications")]
        [Category("CM_PROP_RULE_TITLE_SINGLE")]
        [EditorTemplate("EditorTemplate_RowColumnIndex", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/ExcelTools/Editing/PropertyEditorTemplates.xaml")]
        [LogicalSortKey("A", "E")]
        public IntIndex2D OffsetBetweenApplications
        {
            get { return new IntIndex2D(rule.OffsetBtwApplicationsColumns, rule.OffsetBtwApplicationsRows); }
            set { rule.OffsetBtwApplications = new System.Windows.Point(value.X, value.Y); }
        }

        /// <summary>
        /// How many cells the value of one property occupies
        /// </summary>
        [DisplayName("CM_PROP_RULE_RANGE")]
        [Category("CM_PROP_RULE_TITLE_SINGLE")]
        [LogicalSortKey("A", "F")]
        public ExcelMappingRange RangeOfValuesPerProperty
        {
            get { return rule.RangeOfValuesPerProperty; }
            set { rule.RangeOfValuesPerProperty = value; }
        }

        /// <summary>
        /// True: the properties of one item are written side by side in a row
        /// </summary>
        [DisplayName("Horizontal")]
        [Category("CM_PROP_RULE_TITLE_SINGLE")]
        [LogicalSortKey("A", "G")]
        public bool OrderHorizontally
        {
            get { return rule.OrderHorizontally; }
            set { rule.OrderHorizontally = value; }
        }

        /// <summary>
        /// Inactive rules (and the rules below them) write nothing
        /// </summary>
        [DisplayName("Active")]
        [Category("CM_PROP_RULE_TITLE_SINGLE")]
        [LogicalSortKey("A", "H")]
        public bool IsActive
        {
            get { return rule.NodeIsActive; }
            set { rule.NodeIsActive = value; }
        }

        private void Rule_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && propertyTranslation.TryGetValue(e.PropertyName, out List<string> affectedProperties))
                affectedProperties.ForEach(x => this.NotifyPropertyChanged(x));
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
                this.rule.PropertyChanged -= this.Rule_PropertyChanged;
            base.Dispose(disposing);
        }
    }
}
