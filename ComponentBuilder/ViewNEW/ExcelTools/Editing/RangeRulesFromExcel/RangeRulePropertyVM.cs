/*
 * Presents a pair of Excel mappings, one for text cells and one for value cells, as a single
 * property-grid object with a start, a size and a sheet name for each. Getters and setters go
 * straight to the two DataToExcelMapping objects, and the size setters write to both mappings so
 * their column counts stay equal. Change events from each mapping are translated into the VM
 * property names of its own group, and Dispose detaches both handlers.
 */
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ParameterStructure.EXCEL;
using System.Windows.Media.Media3D;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.RangeRulesFromExcel
{
    /// <summary>
    /// VM that is used to display a range rule and its editors in the PropertyEditor
    /// </summary>
    public class RangeRulePropertyVM : ViewModelBase
    {
        /// <summary>
        /// A Range change refreshes both start and size, since both live in one Point4D; this table
        /// names only text-group properties.
        /// </summary>
        private static readonly Dictionary<string, List<string>> textPropertyTranslations = new Dictionary<string, List<string>>()
        {
            { "Range", new List<string>(){ nameof(RangeRulePropertyVM.TextRangeStart), nameof(RangeRulePropertyVM.TextRange) } },
            { "SheetName", new List<string>(){ nameof(RangeRulePropertyVM.TextSheetName) } },
        };

        /// <summary>
        /// Value-group counterpart of the text table, so a value mapping change never refreshes
        /// text-group properties.
        /// </summary>
        private static readonly Dictionary<string, List<string>> valuePropertyTranslations = new Dictionary<string, List<string>>()
        {
            { "Range", new List<string>(){ nameof(RangeRulePropertyVM.ValueRange), nameof(RangeRulePropertyVM.ValueRangeStart)} },
            { "SheetName", new List<string>(){ nameof(RangeRulePropertyVM.ValueSheetName) } },
        };

        /// <summary>
        /// Held for the VM's lifetime; the properties read and write these mappings directly, with
        /// no copy.
        /// </summary>
        private DataToExcelMapping textRange;
        private DataToExcelMapping valueRange;

        [DisplayName("CM_PROP_RULE_RANGESTART")]
        [Category("CM_PROP_RANGERULE_CATEGORY_TEXTRANGE")]
        [EditorTemplate("EditorTemplate_RowColumnIndex", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/ExcelTools/Editing/PropertyEditorTemplates.xaml")]
        [LogicalSortKey("A", "A")]
        public IntIndex2D TextRangeStart
        {
            get { return new IntIndex2D((int)this.textRange.Range.X, (int)this.textRange.Range.Y); }
            // Start clamped to at least 1 per axis; the size is kept unchanged.
            set { this.textRange.Range = new Point4D(Math.Max(1, value.X), Math.Max(1, value.Y), this.textRange.Range.Z, this.textRange.Range.W); }
        }

        [DisplayName("CM_PROP_RULE_RANGE")]
        [Category("CM_PROP_RANGERULE_CATEGORY_TEXTRANGE")]
        [EditorTemplate("EditorTemplate_RowColumnCount", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/ExcelTools/Editing/PropertyEditorTemplates.xaml")]
        [LogicalSortKey("B", "A")]
        public IntIndex2D TextRange
        {
            get { return new IntIndex2D((int)this.textRange.Range.Z, (int)this.textRange.Range.W); }
            set
            {
                // The column count (Z) is shared: both mappings get it, clamped to 1 or more. Rows
                // differ: the text mapping takes the new row count, while the value mapping keeps
                // its own, raised to at least 1. E.g. setting (3, 0) over text (1, 1, 2, 5) and
                // value (4, 1, 2, 7) gives text (1, 1, 3, 1) and value (4, 1, 3, 7).
                this.textRange.Range = new Point4D(this.textRange.Range.X, this.textRange.Range.Y, Math.Max(1, value.X), Math.Max(1, value.Y));
                this.valueRange.Range = new Point4D(this.valueRange.Range.X, this.valueRange.Range.Y, Math.Max(1, value.X), Math.Max(1, this.valueRange.Range.W));
            }
        }

        [DisplayName("CM_PROP_RULE_SHEETNAME")]
        [Category("CM_PROP_RANGERULE_CATEGORY_TEXTRANGE")]
        [LogicalSortKey("C", "A")]
        public string TextSheetName
        {
            // The sheet name is not synchronised between the two mappings.
            get { return this.textRange.SheetName; }
            set { this.textRange.SheetName = value; }
        }

        [DisplayName("CM_PROP_RULE_RANGESTART")]
        [Category("CM_PROP_RANGERULE_CATEGORY_VALUERANGE")]
        [EditorTemplate("EditorTemplate_RowColumnIndex", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/ExcelTools/Editing/PropertyEditorTemplates.xaml")]
        [LogicalSortKey("A", "B")]
        public IntIndex2D ValueRangeStart
        {
            get { return new IntIndex2D((int)this.valueRange.Range.X, (int)this.valueRange.Range.Y); }
            // Same clamping as the text start.
            set { this.valueRange.Range = new Point4D(Math.Max(1, value.X), Math.Max(1, value.Y), this.valueRange.Range.Z, this.valueRange.Range.W); }
        }

        [DisplayName("CM_PROP_RULE_RANGE")]
        [Category("CM_PROP_RANGERULE_CATEGORY_VALUERANGE")]
        [EditorTemplate("EditorTemplate_RowColumnCount", ResourcePath = "pack://application:,,,/ComponentBuilder;Component/ViewNEW/ExcelTools/Editing/PropertyEditorTemplates.xaml")]
        [LogicalSortKey("B", "B")]
        public IntIndex2D ValueRange
        {
            get { return new IntIndex2D((int)this.valueRange.Range.Z, (int)this.valueRange.Range.W); }
            set
            {
                // Mirror of the TextRange setter: the value mapping takes both counts, the text
                // mapping only the column count, with its row count copied as is.
                this.valueRange.Range = new Point4D(this.valueRange.Range.X, this.valueRange.Range.Y, Math.Max(1, value.X), Math.Max(1, value.Y));
                this.textRange.Range = new Point4D(this.textRange.Range.X, this.textRange.Range.Y, Math.Max(1, value.X), this.textRange.Range.W);
            }
        }

        [DisplayName("CM_PROP_RULE_SHEETNAME")]
        [Category("CM_PROP_RANGERULE_CATEGORY_VALUERANGE")]
        [LogicalSortKey("C", "B")]
        public string ValueSheetName
        {
            get { return this.valueRange.SheetName; }
            set { this.valueRange.SheetName = value; }
        }

        /// <summary>
        /// Creates a new instance of <see cref="RangeRulePropertyVM"/>
        /// </summary>
        /// <param name="textRange">Mapping for the text values</param>
        /// <param name="valueRange">Mapping for the values</param>
        public RangeRulePropertyVM(DataToExcelMapping textRange, DataToExcelMapping valueRange)
        {
            // A null mapping makes the constructor throw when it subscribes.
            this.textRange = textRange;
            this.valueRange = valueRange;

            // Each mapping has its own handler, so its events refresh only its own group of
            // properties.
            this.textRange.PropertyChanged += this.TextRange_PropertyChanged;
            this.valueRange.PropertyChanged += this.ValueRange_PropertyChanged;
        }

        private void TextRange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (textPropertyTranslations.TryGetValue(e.PropertyName, out List<string> affectedProperties))
                affectedProperties.ForEach(x => this.NotifyPropertyChanged(x));
        }
        private void ValueRange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (valuePropertyTranslations.TryGetValue(e.PropertyName, out List<string> affectedProperties))
                affectedProperties.ForEach(x => this.NotifyPropertyChanged(x));
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Removes the handlers only while not yet marked disposed, then defers to the base
            // class.
            if (!this.IsDisposed)
            {
                this.textRange.PropertyChanged -= this.TextRange_PropertyChanged;
                this.valueRange.PropertyChanged -= this.ValueRange_PropertyChanged;
            }
            base.Dispose(disposing);
        }
    }
}
