using ParameterStructure.Values;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ParameterStructure.EXCEL
{
    using ComponentFactory = ParameterStructure.Component.ComponentFactory;
    using Parameter = ParameterStructure.Parameter.Parameter;

    /// <summary>
    /// A rule that reads a range of a sheet back after the macro of an <see cref="ExcelTool"/> has run.
    /// The values read become a table; the rule then points its target parameters at one cell of that table
    /// (<see cref="TargetPointer"/>). The targets are either one parameter (<see cref="TargetParameter"/>) or, when
    /// <see cref="UnmapByFilter"/>, all parameters of all components that match the component and parameter patterns.
    /// </summary>
    public class ExcelUnmappingRule : PropertyChangedBase
    {
        #region Properties

        /// <summary>
        /// The name of the rule
        /// </summary>
        public string NodeName
        {
            get { return this.nodeName; }
            set { this.SetProperty(ref this.nodeName, value); }
        }
        private string nodeName;

        /// <summary>
        /// The sheet and range to read
        /// </summary>
        public DataToExcelMapping ExcelData { get; }

        /// <summary>
        /// False: the result goes to <see cref="TargetParameter"/>. True: the result goes to all parameters matching the patterns.
        /// </summary>
        public bool UnmapByFilter { get; }

        /// <summary>
        /// The parameter that receives the result when not <see cref="UnmapByFilter"/>
        /// </summary>
        public Parameter TargetParameter
        {
            get { return this.targetParameter; }
            set
            {
                if (this.targetParameter != value)
                {
                    this.targetParameter = value;
                    this.TargetParameterId = value?.ID.ToString();
                    this.NotifyPropertyChanged(nameof(TargetParameter));
                }
            }
        }
        private Parameter targetParameter;

        /// <summary>
        /// The id (as text) of <see cref="TargetParameter"/>; kept when the parameter itself is not known yet (after loading)
        /// </summary>
        public string TargetParameterId { get; private set; }

        /// <summary>
        /// The cell of the result table the targets point at: X = column, Y = row (both starting at 0)
        /// </summary>
        public System.Windows.Point TargetPointer
        {
            get { return new System.Windows.Point(this.targetColumn, this.targetRow); }
            set
            {
                if (this.targetColumn != (int)value.X || this.targetRow != (int)value.Y)
                {
                    this.targetColumn = (int)value.X;
                    this.targetRow = (int)value.Y;
                    this.NotifyPropertyChanged(nameof(TargetPointer));
                }
            }
        }
        private int targetColumn, targetRow;

        /// <summary>The column of <see cref="TargetPointer"/></summary>
        public int TargetColumn => this.targetColumn;
        /// <summary>The row of <see cref="TargetPointer"/></summary>
        public int TargetRow => this.targetRow;

        /// <summary>
        /// Patterns the components of the targets have to match when <see cref="UnmapByFilter"/>
        /// </summary>
        public ObservableCollection<(string, object)> PatternsToMatchInPropertyOfComp { get; }

        /// <summary>
        /// Patterns the target parameters have to match when <see cref="UnmapByFilter"/>
        /// </summary>
        public ObservableCollection<(string, object)> PatternsToMatchInPropertyOfParam { get; }

        #endregion

        #region Init

        /// <summary>
        /// Creates a new rule
        /// </summary>
        /// <param name="nodeName">The name</param>
        /// <param name="excelData">The sheet and range to read</param>
        /// <param name="unmapByFilter">Whether the targets are found by the patterns</param>
        /// <param name="componentPatterns">Patterns for the components of the targets</param>
        /// <param name="parameterPatterns">Patterns for the target parameters</param>
        /// <param name="targetParameter">The target parameter when not unmapping by filter</param>
        /// <param name="targetColumn">Column of the result cell (starting at 0)</param>
        /// <param name="targetRow">Row of the result cell (starting at 0)</param>
        public ExcelUnmappingRule(string nodeName, DataToExcelMapping excelData, bool unmapByFilter,
            IEnumerable<(string, object)> componentPatterns, IEnumerable<(string, object)> parameterPatterns,
            Parameter targetParameter, int targetColumn, int targetRow)
        {
            this.nodeName = nodeName;
            this.ExcelData = excelData;
            this.UnmapByFilter = unmapByFilter;
            this.PatternsToMatchInPropertyOfComp = new ObservableCollection<(string, object)>(componentPatterns ?? Enumerable.Empty<(string, object)>());
            this.PatternsToMatchInPropertyOfParam = new ObservableCollection<(string, object)>(parameterPatterns ?? Enumerable.Empty<(string, object)>());
            this.targetParameter = targetParameter;
            this.TargetParameterId = targetParameter?.ID.ToString();
            this.targetColumn = targetColumn;
            this.targetRow = targetRow;
        }

        /// <summary>
        /// Creates a copy of a rule (with a copy of its range and patterns and the same target parameter)
        /// </summary>
        /// <param name="original">The rule to copy</param>
        public ExcelUnmappingRule(ExcelUnmappingRule original)
            : this(original.NodeName, DataToExcelMapping.Copy(new[] { original.ExcelData })[0], original.UnmapByFilter,
                  original.PatternsToMatchInPropertyOfComp, original.PatternsToMatchInPropertyOfParam, original.TargetParameter,
                  original.targetColumn, original.targetRow)
        {
            this.TargetParameterId = original.TargetParameterId;
        }

        /// <summary>
        /// Creates a rule that reads cell A1 of "Sheet1" into the given parameter
        /// </summary>
        /// <param name="target">The target parameter, may be null</param>
        public static ExcelUnmappingRule Default_TargetRule(Parameter target)
        {
            return new ExcelUnmappingRule("Output", new DataToExcelMapping("Sheet1", 1, 1, 1, 1), false,
                null, null, target, 0, 0);
        }

        /// <summary>
        /// Creates a rule that reads cell A1 of "Sheet1" into all parameters named "Result"
        /// </summary>
        public static ExcelUnmappingRule Default_FilterRule()
        {
            return new ExcelUnmappingRule("Output", new DataToExcelMapping("Sheet1", 1, 1, 1, 1), true,
                null, new[] { ("Name", (object)"Result") }, null, 0, 0);
        }

        #endregion

        #region Unmapping

        /// <summary>
        /// The parameters that receive the result
        /// </summary>
        /// <param name="factory">The component factory, searched when unmapping by filter</param>
        public IEnumerable<Parameter> UnmappingTargets(ComponentFactory factory)
        {
            if (!this.UnmapByFilter)
            {
                if (this.TargetParameter != null)
                    yield return this.TargetParameter;
                yield break;
            }

            foreach (var component in factory.GetAllComponents())
            {
                if (!ExcelPatternMatching.Matches(component, this.PatternsToMatchInPropertyOfComp))
                    continue;
                foreach (var parameter in component.ContainedParameters.Values)
                {
                    if (parameter != null && ExcelPatternMatching.Matches(parameter, this.PatternsToMatchInPropertyOfParam))
                        yield return parameter;
                }
            }
        }

        /// <summary>
        /// Points all target parameters at the cell <see cref="TargetPointer"/> of the result table.
        /// Nothing happens when there is no table or the cell lies outside it.
        /// </summary>
        /// <param name="table">The table holding the values read by this rule</param>
        /// <param name="factory">The component factory, searched when unmapping by filter</param>
        public void ApplyUnmapping(MultiValueBigTable table, ComponentFactory factory)
        {
            if (table == null)
                return;
            if (this.targetRow < 0 || this.targetRow >= table.RowHeaders.Count ||
                this.targetColumn < 0 || this.targetColumn >= table.ColumnHeaders.Count)
                return;

            foreach (var parameter in this.UnmappingTargets(factory).ToList())
            {
                parameter.MultiValuePointer = new MultiValueBigTable.MultiValueBigTablePointer(table, this.targetRow, this.targetColumn);
            }
        }

        /// <summary>
        /// Finds the target parameter by <see cref="TargetParameterId"/> among the parameters of the factory's components
        /// </summary>
        /// <param name="factory">The component factory</param>
        internal void RestoreTargetParameter(ComponentFactory factory)
        {
            if (this.TargetParameterId == null || this.targetParameter != null)
                return;

            var parameter = factory.GetAllComponents().SelectMany(c => c.ContainedParameters.Values)
                .FirstOrDefault(p => p != null && p.ID.ToString() == this.TargetParameterId);
            if (parameter != null)
            {
                this.targetParameter = parameter;
                this.NotifyPropertyChanged(nameof(TargetParameter));
            }
        }

        /// <summary>
        /// Sets the id of the target parameter that <see cref="RestoreTargetParameter"/> looks for (after loading)
        /// </summary>
        internal void SetTargetParameterId(string id)
        {
            this.TargetParameterId = id;
        }

        #endregion

        /// <inheritdoc />
        public override string ToString()
        {
            return this.NodeName;
        }
    }
}
