using ParameterStructure.Algorithms.Component;
using SIMULTAN.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace ParameterStructure.EXCEL
{
    using Component = ParameterStructure.Component.Component;
    using ComponentFactory = ParameterStructure.Component.ComponentFactory;

    /// <summary>
    /// An Excel tool: rules that write components into ranges of a workbook (<see cref="InputRules"/>), the macro
    /// that is run afterwards (<see cref="MacroName"/>), and rules that read the results back
    /// (<see cref="OutputRules"/> into parameters, <see cref="OutputRangeRules"/> into new tables).
    /// </summary>
    public class ExcelTool : PropertyChangedBase
    {
        #region Properties

        /// <summary>
        /// The name of the tool
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }
        private string name;

        /// <summary>
        /// The macro of the workbook that is run after the input was written
        /// </summary>
        public string MacroName
        {
            get { return this.macroName; }
            set { this.SetProperty(ref this.macroName, value); }
        }
        private string macroName;

        /// <summary>
        /// How many levels of sub-components are listed below each component when mapping components to rules
        /// </summary>
        public int MaxLevel
        {
            get { return this.maxLevel; }
            set { this.SetProperty(ref this.maxLevel, value); }
        }
        private int maxLevel;

        /// <summary>
        /// How many references are followed when mapping components to rules
        /// </summary>
        public int MaxRefLevel
        {
            get { return this.maxRefLevel; }
            set { this.SetProperty(ref this.maxRefLevel, value); }
        }
        private int maxRefLevel;

        /// <summary>
        /// The root rules that write components to the workbook. The first entry is always the rule that stands
        /// for "no rule" (see <see cref="ExcelMappingNode.IsNothing"/>).
        /// </summary>
        public ObservableCollection<ExcelMappingNode> InputRules { get; }

        /// <summary>
        /// The rules that read results back into parameters
        /// </summary>
        public ObservableCollection<ExcelUnmappingRule> OutputRules { get; }

        /// <summary>
        /// Ranges that are read back into new tables. They come in pairs: a range of type string with the column
        /// headers (the first row holds the names, an optional second row the units), followed by a range of type
        /// double with the values.
        /// </summary>
        public ObservableCollection<KeyValuePair<DataToExcelMapping, Type>> OutputRangeRules { get; }

        #endregion

        #region Init

        /// <summary>
        /// Creates a new tool without rules
        /// </summary>
        /// <param name="macroName">The macro</param>
        public ExcelTool(string name, string macroName)
            : this(name, macroName, 8, 2, null, null, null)
        { }

        /// <summary>
        /// Creates a new tool
        /// </summary>
        /// <param name="macroName">The macro</param>
        /// <param name="maxLevel">See <see cref="MaxLevel"/></param>
        /// <param name="maxRefLevel">See <see cref="MaxRefLevel"/></param>
        /// <param name="inputRules">The root input rules (without the "no rule" entry, which is added)</param>
        public ExcelTool(string name, string macroName, int maxLevel, int maxRefLevel,
            IEnumerable<ExcelMappingNode> inputRules, IEnumerable<ExcelUnmappingRule> outputRules,
            IEnumerable<KeyValuePair<DataToExcelMapping, Type>> outputRangeRules)
        {
            this.name = name;
            this.macroName = macroName;
            this.maxLevel = maxLevel;
            this.maxRefLevel = maxRefLevel;

            this.InputRules = new ObservableCollection<ExcelMappingNode>();
            this.InputRules.Add(ExcelMappingNode.Nothing());
            if (inputRules != null)
                foreach (var rule in inputRules.Where(x => !ExcelMappingNode.IsNothing(x)))
                    this.InputRules.Add(rule);

            this.OutputRules = new ObservableCollection<ExcelUnmappingRule>(outputRules ?? Enumerable.Empty<ExcelUnmappingRule>());
            this.OutputRangeRules = new ObservableCollection<KeyValuePair<DataToExcelMapping, Type>>(
                outputRangeRules ?? Enumerable.Empty<KeyValuePair<DataToExcelMapping, Type>>());
        }

        /// <summary>
        /// Creates a copy of a tool with copies of all rules
        /// </summary>
        /// <param name="original">The tool to copy</param>
        public ExcelTool(ExcelTool original)
            : this(original.Name, original.MacroName, original.MaxLevel, original.MaxRefLevel,
                  original.InputRules.Where(x => !ExcelMappingNode.IsNothing(x)).Select(x => ExcelMappingNode.Copy(x, x.NodeName)).ToList(),
                  original.OutputRules.Select(x => new ExcelUnmappingRule(x)).ToList(),
                  original.OutputRangeRules.Select(x => new KeyValuePair<DataToExcelMapping, Type>(
                      DataToExcelMapping.Copy(new[] { x.Key })[0], x.Value)).ToList())
        { }

        #endregion

        #region Rule order

        /// <summary>
        /// Moves a root rule one position up. The "no rule" entry stays first.
        /// </summary>
        public void MoveRuleUp(ExcelMappingNode rule)
        {
            int index = this.InputRules.IndexOf(rule);
            if (index > 1)
                this.InputRules.Move(index, index - 1);
        }

        /// <summary>
        /// Moves a root rule one position down
        /// </summary>
        public void MoveRuleDown(ExcelMappingNode rule)
        {
            int index = this.InputRules.IndexOf(rule);
            if (index >= 1 && index < this.InputRules.Count - 1)
                this.InputRules.Move(index, index + 1);
        }

        #endregion

        #region Mapping components to rules

        /// <summary>
        /// Lists the occurrences of the given components and of the components below them (sub-components down to
        /// <paramref name="maxLevel"/> levels, referenced components over at most <paramref name="maxRefLevel"/> references),
        /// each with the rule of this tool it is mapped to.
        /// </summary>
        /// <param name="components">The top components</param>
        /// <param name="maxLevel">The number of levels below each top component</param>
        /// <param name="maxRefLevel">The number of references to follow</param>
        /// <param name="maxNrFoundElements">The largest number of entries to list</param>
        /// <returns>The entries in tree order, and True when the list was cut at <paramref name="maxNrFoundElements"/></returns>
        public (List<Component2ExcelMappingDisplay> mappings, bool removed) GetMappings(List<Component> components,
            int maxLevel, int maxRefLevel, long maxNrFoundElements)
        {
            var result = new List<Component2ExcelMappingDisplay>();
            bool complete = true;
            foreach (var component in components)
            {
                if (component == null)
                    continue;
                if (!this.CollectMappings(component, 0, 0, maxLevel, maxRefLevel, maxNrFoundElements, new List<long>(), result))
                {
                    complete = false;
                    break;
                }
            }
            return (result, !complete);
        }

        private bool CollectMappings(Component component, int level, int refLevel, int maxLevel, int maxRefLevel,
            long maxCount, List<long> parentPath, List<Component2ExcelMappingDisplay> result)
        {
            if (result.Count >= maxCount)
                return false;

            var path = new List<long>(parentPath) { component.ID.LocalId };
            ExcelMappingNode rule = null;
            if (component.MappingsPerExcelTool.TryGetValue(this.Name, out var rules))
                rules.TryGetValue(Component2ExcelMappingDisplay.PathToKey(path), out rule);
            result.Add(new Component2ExcelMappingDisplay(component, level, rule));

            if (level >= maxLevel)
                return true;

            foreach (var sub in component.ContainedComponents.Values)
            {
                if (sub != null && !this.CollectMappings(sub, level + 1, refLevel, maxLevel, maxRefLevel, maxCount, path, result))
                    return false;
            }

            if (refLevel < maxRefLevel)
            {
                foreach (var reference in component.ReferencedComponents)
                {
                    var target = reference.Reference;
                    if (target != null && !this.CollectMappings(target, level + 1, refLevel + 1, maxLevel, maxRefLevel, maxCount, path, result))
                        return false;
                }
            }
            return true;
        }

        #endregion

        #region Mapping to the workbook

        /// <summary>
        /// Applies the rules to the components and returns the ranges to write. Each entry applies its rule (and the
        /// rules below it) to its component; an entry whose rule was already applied continues where the previous
        /// application of that rule ended.
        /// </summary>
        /// <param name="mapping">The components with the rules they are mapped to</param>
        /// <param name="trace">Returns the record of the run</param>
        /// <returns>The ranges with the data to write, one per written property value</returns>
        public List<DataToExcelMapping> MapToInput(List<KeyValuePair<Component, ExcelMappingNode>> mapping, out ExcelMappingTrace trace)
        {
            trace = new ExcelMappingTrace();
            var result = new List<DataToExcelMapping>();
            var applications = new Dictionary<ExcelMappingNode, int>();

            int order = 0;
            foreach (var entry in mapping)
            {
                var rule = entry.Value;
                if (entry.Key == null || rule == null || ExcelMappingNode.IsNothing(rule))
                    continue;

                order++;
                applications.TryGetValue(rule, out int done);
                applications[rule] = this.ApplyRule(rule, entry.Key, 1 + rule.OffsetFromParentColumns, 1 + rule.OffsetFromParentRows,
                    done, 0, order, result, trace);
            }

            return result;
        }

        /// <summary>
        /// Applies a rule to a component
        /// </summary>
        /// <returns>The number of applications of the rule after this call</returns>
        private int ApplyRule(ExcelMappingNode rule, Component component, int column, int row, int applications, int level,
            int order, List<DataToExcelMapping> result, ExcelMappingTrace trace)
        {
            trace.RuleStart(level, rule, component.Name);
            if (!rule.NodeIsActive)
            {
                trace.RuleEnd(level, rule, 0);
                return applications;
            }

            int count = applications;
            int written = 0;
            foreach (var item in this.GetItems(rule, component, order))
            {
                string itemName = ExcelPatternMatching.ItemName(item);
                if (!ExcelPatternMatching.Matches(item, rule.PatternsToMatchInProperty))
                {
                    trace.Element(level, rule, itemName, "does not match the patterns");
                    continue;
                }

                int itemColumn = column + count * rule.OffsetBtwApplicationsColumns;
                int itemRow = row + count * rule.OffsetBtwApplicationsRows;
                this.WriteItem(rule, item, itemColumn, itemRow, result);
                trace.Element(level, rule, itemName, string.Format(CultureInfo.InvariantCulture, "written to {0} column {1} row {2}",
                    rule.SheetName, itemColumn, itemRow));
                count++;
                written++;

                var childComponent = item as Component ?? component;
                if (rule.Children.Count > 0)
                {
                    trace.ElementStart(level, rule, itemName);
                    foreach (var child in rule.Children)
                    {
                        this.ApplyRule(child, childComponent, itemColumn + child.OffsetFromParentColumns, itemRow + child.OffsetFromParentRows,
                            0, level + 1, count, result, trace);
                    }
                    trace.ElementEnd(level, rule, itemName);
                }
            }

            trace.RuleEnd(level, rule, written);
            return count;
        }

        private IEnumerable<object> GetItems(ExcelMappingNode rule, Component component, int order)
        {
            switch (rule.Subject)
            {
                case MappingSubject.Component:
                    switch (rule.Strategy)
                    {
                        case TraversalStrategy.Children:
                            return component.ContainedComponents.Values.Where(x => x != null);
                        case TraversalStrategy.Ancestors:
                            return Enumerable.Reverse(ComponentStructure.GetPathFromRoot(component)).Skip(1);
                        default:
                            return new object[] { component };
                    }
                case MappingSubject.Parameter:
                    return component.ContainedParameters.Values.Where(x => x != null);
                case MappingSubject.Function:
                    return component.ContainedCalculations.Where(x => x != null);
                case MappingSubject.Geometry:
                case MappingSubject.GeometryTransformation:
                case MappingSubject.GeometricRelationship:
                    return component.GeometryInstances.Where(x => x != null);
                case MappingSubject.Order:
                    return new object[] { (double)order };
                case MappingSubject.List:
                    return new object[] { component.ContainedComponents.Values.Where(x => x != null).Select(x => x.Name).ToList() };
                default:
                    return Enumerable.Empty<object>();
            }
        }

        /// <summary>
        /// Writes the values of one item, starting at the given cell
        /// </summary>
        private void WriteItem(ExcelMappingNode rule, object item, int column, int row, List<DataToExcelMapping> result)
        {
            if (rule.Subject == MappingSubject.Order || rule.Subject == MappingSubject.List)
            {
                this.WriteValue(rule, item, column, row, result, rule.Subject == MappingSubject.List);
                return;
            }

            foreach (var property in rule.Properties)
            {
                ExcelPatternMatching.TryGetPropertyValue(item, property.Key, out var value);
                var (width, height) = this.WriteValue(rule, value, column, row, result, false);
                if (rule.OrderHorizontally)
                    column += width;
                else
                    row += height;
            }
        }

        /// <summary>
        /// Writes one value as a block of cells
        /// </summary>
        /// <returns>The number of columns and rows the block occupies</returns>
        /// <param name="column">First column</param>
        /// <param name="row">First row</param>
        /// <param name="result">Receives the range</param>
        /// <param name="asSequence">True to write a sequence cell by cell whatever <see cref="ExcelMappingNode.RangeOfValuesPerProperty"/> says</param>
        private (int width, int height) WriteValue(ExcelMappingNode rule, object value, int column, int row, List<DataToExcelMapping> result,
            bool asSequence)
        {
            List<List<object>> cells;
            if (rule.RangeOfValuesPerProperty == ExcelMappingRange.MatrixValues && ExcelPatternMatching.IsSequence(value)
                && ((IEnumerable)value).Cast<object>().Any() && ((IEnumerable)value).Cast<object>().All(ExcelPatternMatching.IsSequence))
            {
                cells = ((IEnumerable)value).Cast<object>().Select(r => ((IEnumerable)r).Cast<object>().ToList()).ToList();
            }
            else if ((asSequence || rule.RangeOfValuesPerProperty != ExcelMappingRange.SingleValue) && ExcelPatternMatching.IsSequence(value))
            {
                var line = ((IEnumerable)value).Cast<object>().ToList();
                if (line.Count == 0)
                    return (1, 1);
                cells = rule.OrderHorizontally ?
                    new List<List<object>> { line } :
                    line.Select(x => new List<object> { x }).ToList();
            }
            else
            {
                cells = new List<List<object>> { new List<object> { value } };
            }

            if (cells.All(r => r.All(ExcelPatternMatching.IsNumber)))
            {
                result.Add(new DataToExcelMapping(rule.SheetName, column, row,
                    cells.Select(r => r.Select(x => Convert.ToDouble(x, CultureInfo.InvariantCulture)).ToList()).ToList()));
            }
            else
            {
                result.Add(new DataToExcelMapping(rule.SheetName, column, row,
                    cells.Select(r => r.Select(ToText).ToList()).ToList()));
            }

            return (Math.Max(1, cells.Max(r => r.Count)), cells.Count);
        }

        private static string ToText(object value)
        {
            if (value == null)
                return string.Empty;
            if (value is IFormattable formattable)
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            return value.ToString();
        }

        #endregion

        #region Dependencies

        /// <summary>
        /// Connects the output rules with their target parameters after the tool was loaded
        /// </summary>
        /// <param name="factory">The component factory of the project</param>
        public void RestoreDependencies(ComponentFactory factory)
        {
            foreach (var rule in this.OutputRules)
                rule.RestoreTargetParameter(factory);
        }

        #endregion

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Name;
        }
    }
}
