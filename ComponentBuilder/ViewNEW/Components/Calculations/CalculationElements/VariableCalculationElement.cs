using ParameterStructure.Calculations;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using SIMULTAN;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using static ParameterStructure.Calculations.CalculationParameterMetaData;
using SimMultiValueBigTable = ParameterStructure.Values.MultiValueBigTable;

namespace ComponentBuilder.ViewNEW.Components.Calculations.CalculationElements
{
    /// <summary>
    /// Implementation of a calculation element for variables (or variable collections, if a range is set).
    /// </summary>
    public class VariableCalculationElement : BaseCalculationElement
    {
        /// <summary>
        /// The variable operand referenced by this calculation element.
        /// </summary>
        public MultiValueExpressionParameter Operand { get; }
        /// <summary>
        /// Returns the symbol of the operand used in operations, as referenced by the calculation element.
        /// </summary>
        public string Symbol => Operand.Symbol;
        /// <summary>
        /// Returns the name of the parameter referenced by this element, or an empty string if no parameter is referenced.
        /// </summary>
        public string Parameter => parameter != null ? parameter.Name : string.Empty;
        /// <summary>
        /// Returns true when the symbol is bound to a parameter.
        /// </summary>
        public bool IsBound => parameter != null;

        /// <summary>
        /// The sim object backend for the target parameter, or null if the symbol is not bound to a value.
        /// </summary>
        private ParameterStructure.Parameter.Parameter parameter;
        /// <summary>
        /// The metadata associated with this calculation element.
        /// </summary>
        private CalculationParameterMetaData metaData;

        /// <summary>
        /// The initial start row of the value range that is copied to the calculation.
        /// </summary>
        public int RangeStartRow
        {
            // Row and column positions are stored as start plus count, so every end value below is
            // derived as start + count and is exclusive.
            get => metaData.Range.RowStart;
            set
            {
                // Keeps the old exclusive end fixed, so moving the start changes the count.
                // Example: start 2, count 5 (end 7), new start 4 gives count 3. A start past the
                // end yields a negative count.
                int oldRowEnd = metaData.Range.RowStart + metaData.Range.RowCount;
                metaData.Range = new SIMULTAN.Util.RowColumnRange(value, metaData.Range.ColumnStart, oldRowEnd - value, metaData.Range.ColumnCount);
            }
        }
        /// <summary>
        /// The initial end row of the value range that is copied to the calculation.
        /// </summary>
        public int RangeEndRow
        {
            // Exclusive end: a range starting at row 2 with 5 rows reports 7.
            get => metaData.Range.RowStart + metaData.Range.RowCount;
            // Moving the end keeps the start and recomputes the count as value - start. Example:
            // start 2, new end 6 gives count 4.
            set { metaData.Range = new SIMULTAN.Util.RowColumnRange(metaData.Range.RowStart, metaData.Range.ColumnStart, value - metaData.Range.RowStart, metaData.Range.ColumnCount); }
        }
        /// <summary>
        /// The initial start column of the value range that is copied to the calculation.
        /// </summary>
        public int RangeStartColumn
        {
            get => metaData.Range.ColumnStart;
            set
            {
                // Same rule as for rows: the old column end stays fixed and the count absorbs the
                // shift.
                int oldColumnEnd = metaData.Range.ColumnStart + metaData.Range.ColumnCount;
                metaData.Range = new SIMULTAN.Util.RowColumnRange(metaData.Range.RowStart, value, metaData.Range.RowCount, oldColumnEnd - value);
            }
        }
        /// <summary>
        /// The initial end column of the value range that is copied to the calculation.
        /// </summary>
        public int RangeEndColumn
        {
            // Exclusive end column, derived as start + count.
            get => metaData.Range.ColumnStart + metaData.Range.ColumnCount;
            // Only the column count changes. An end before the start gives a negative count.
            set { metaData.Range = new SIMULTAN.Util.RowColumnRange(metaData.Range.RowStart, metaData.Range.ColumnStart, metaData.Range.RowCount, value - metaData.Range.ColumnStart); }
        }

        /// <summary>
        /// Specifies if randomization is used for this operand
        /// </summary>
        public bool IsRandomized { get => metaData.IsRandomized; set => metaData.IsRandomized = value; }
        /// <summary>
        /// Specifies the mean relative to the value. If relative deviation is used, a mean != 1 translates into a shift of values
        /// </summary>
        public double RandomizeMean { get => metaData.RandomizeRelativeMean; set => metaData.RandomizeRelativeMean = value; }
        /// <summary>
        /// Specifies the width of the distribution, either absolute or relative to the value
        /// </summary>
        public double RandomizeDeviation { get => metaData.RandomizeDeviation; set => metaData.RandomizeDeviation = value; }
        /// <summary>
        /// Specifies if RandomizeDeviation is the absolute width of the distribution. See also <see cref="IsDeviationRel"/> as the opposite
        /// </summary>
        public bool IsDeviationAbs { get => metaData.RandomizeDeviationMode == DeviationModeType.Absolute; set { if (value) metaData.RandomizeDeviationMode = DeviationModeType.Absolute; } }
        /// <summary>
        /// Specifies if RandomizeDeviation is the width of the distribution relative to the value. See also <see cref="IsDeviationAbs"/> as the opposite
        /// </summary>
        public bool IsDeviationRel { get => metaData.RandomizeDeviationMode == DeviationModeType.Relative; set { if (value) metaData.RandomizeDeviationMode = DeviationModeType.Relative; } }

        /// <summary>
        /// Specifies if randomization is clamped to a minimum/maximum
        /// </summary>
        public bool IsClamping { get => metaData.RandomizeIsClamping; set => metaData.RandomizeIsClamping = value; }
        /// <summary>
        /// Specifies the minimum and maximum value of randomization, relative to the given value
        /// </summary>
        public double ClampDeviaton { get => metaData.RandomizeClampDeviation; set => metaData.RandomizeClampDeviation = value; }

        /// <summary>
        /// Collection of properties whose values are translated into a view model property update of this object
        /// </summary>
        private Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(CalculationParameterMetaData.Range), new List<string>() { nameof(RangeStartColumn), nameof(RangeStartRow), nameof(RangeEndColumn), nameof(RangeEndRow)} },
            { nameof(CalculationParameterMetaData.IsRandomized), new List<string>() { nameof(IsRandomized) } },
            { nameof(CalculationParameterMetaData.RandomizeDeviation), new List<string>() { nameof(RandomizeDeviation) } },
            { nameof(CalculationParameterMetaData.RandomizeRelativeMean), new List<string>() { nameof(RandomizeMean) } },
            { nameof(CalculationParameterMetaData.RandomizeDeviationMode), new List<string>() { nameof(IsDeviationAbs), nameof(IsDeviationRel)} },
            { nameof(CalculationParameterMetaData.RandomizeIsClamping), new List<string>() { nameof(IsClamping) } },
            { nameof(CalculationParameterMetaData.RandomizeClampDeviation), new List<string>() { nameof(ClampDeviaton) } },
        };

        /// <summary>
        /// Creates a new calculation element for a variable operand.
        /// </summary>
        /// <param name="operand">The variable operand that the element references.</param>
        /// <param name="calculation">The calculation this element belongs to.</param>
        public VariableCalculationElement(MultiValueExpressionParameter operand, Calculation calculation) : base(calculation)
        {
            // Stored before the lookup, so Symbol stays available even when the symbol is not
            // bound.
            this.Operand = operand;

            // An unbound symbol leaves both parameter and metaData null. The range and
            // randomization properties then throw, because they dereference
            // metaData without checking it.
            if (Calculation.InputParams.TryGetValue(this.Operand.Symbol, out Parameter param))
            {
                this.parameter = param;
                // The metadata instance is shared with the calculation, so setters here write
                // straight into the calculation's settings.
                this.metaData = Calculation.InputParams.GetMetaData(this.Operand.Symbol);
                // This subscription keeps the element reachable from the metadata until Dispose
                // removes it.
                this.metaData.PropertyChanged += MetaData_PropertyChanged;
            }
        }

        /// <summary>
        /// Called if a property in <see cref="CalculationParameterMetaData"/> changed.
        /// Updates the propert(ies) in this object.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MetaData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Check the translation. If the property is in there, we have to update the view model properties listed as value.
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> names))
            {
                // One metadata property can map to several view properties. Range fans out to all
                // four bounds, and the deviation mode to both the absolute and the relative flags.
                names.ForEach(x => NotifyPropertyChanged(x));
            }
        }

        ///<inheritdoc/>
        public override object PreviewVM()
        {
            // A new snapshot is built on every call. It does not follow later changes to the table
            // or value.
            return new VariableElementPreviewVM(this);
        }

        #region Overrides
        ///<inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Guards against unsubscribing twice. The base class is still called every time.
            if (!IsDisposed && this.metaData != null)
            {
                this.metaData.PropertyChanged -= MetaData_PropertyChanged;
            }
            base.Dispose(disposing);
        }
        #endregion
    }

    /// <summary>
    /// Read-only snapshot of a variable's value for previews. Headers and values are capped at the
    /// first 10 rows and 10 columns, while SizeText reports the full size.
    /// </summary>
    public class VariableElementPreviewVM
    {
        /// <summary>
        /// The calculation element this view model represents.
        /// </summary>
        private VariableCalculationElement variableElement;

        /// <summary>
        /// Returns the symbol of the wrapped calculation element.
        /// </summary>
        public string Symbol => variableElement.Operand.Symbol;
        /// <summary>
        /// Returns the parameter name of the wrapped calculation element, or an empty string if no parameter is referenced.
        /// </summary>
        public string Parameter => variableElement.Parameter;
        /// <summary>
        /// Returns true when the symbol of the wrapped calculation element is bound to a parameter.
        /// </summary>
        public bool IsBound => variableElement.IsBound;
        /// <summary>
        /// Gets the size text.
        /// </summary>
        /// <value>
        /// The size text.
        /// </value>
        public string SizeText { get; }
        /// <summary>
        /// Gets the row headers.
        /// </summary>
        /// <value>
        /// The row headers.
        /// </value>
        public List<(string name, string unit)> RowHeaders { get; }
        /// <summary>
        /// Gets the column headers.
        /// </summary>
        /// <value>
        /// The column headers.
        /// </value>
        public List<(string name, string unit)> ColumnHeaders { get; }
        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        public double[,] Values { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableElementPreviewVM"/> class.
        /// </summary>
        /// <param name="variableElement">The variable element.</param>
        public VariableElementPreviewVM(VariableCalculationElement variableElement)
        {
            this.variableElement = variableElement;

            // Create empty ranges
            RowHeaders = null;
            // Both header lists stay null unless the parameter points to a big table. Values stays
            // null and SizeText stays unset when nothing is referenced.
            ColumnHeaders = null;
            Values = null;

            // This indexer is used without a TryGetValue check, unlike the element's constructor.
            var param = variableElement.Calculation.InputParams[variableElement.Operand.Symbol];
            var referencedParameter = param?.GetReferencedParameter();

            // Only a big-table value field yields headers. Other multi-value kinds fall through to
            // the single current value.
            if (referencedParameter != null && referencedParameter.MultiValuePointer != null
                && referencedParameter.MultiValuePointer.ValueField is SimMultiValueBigTable table)
            {
                // We have a multivalue table, generate the headers
                RowHeaders = new List<(string name, string unit)>();
                ColumnHeaders = new List<(string name, string unit)>();

                // Index 0 counts rows and index 1 counts columns. Example: a 25x3 table shows 10
                // row headers and 3 column headers.
                for (int i = 0; i < Math.Min(10, table.Count(0)); i++)
                    RowHeaders.Add((table.RowHeaders[i].Name, table.RowHeaders[i].Unit));

                for (int i = 0; i < Math.Min(10, table.Count(1)); i++)
                    ColumnHeaders.Add((table.ColumnHeaders[i].Name, table.ColumnHeaders[i].Unit));

                // Takes the same capped block as the headers, so Values matches the header counts:
                // 10x3 for a 25x3 table.
                Values = table.GetRange(new RowColumnRange(0, 0, Math.Min(10, table.Count(0)), Math.Min(10, table.Count(1))));
                SizeText = string.Format(Lang.CM_MVCALCEDITOR_SIZEFORMAT, table.Count(0), table.Count(1));
            }
            else if (referencedParameter != null)
            {
                // A scalar parameter is shown as a 1x1 grid with no headers.
                Values = new double[,] { { referencedParameter.ValueCurrent } };
                SizeText = string.Format(Lang.CM_MVCALCEDITOR_SIZEFORMAT, 1, 1);
            }
        }
    }
}
