/*
 * Records one mapping run as a flat list of steps, in the order the methods are called. Each
 * method appends one ExcelMappingTraceStep whose flags mark its kind: RuleStart and RuleEnd
 * bracket a rule (IsRecursionInRules true), ElementStart and ElementEnd bracket an element's child
 * rules (false), and Element logs a single step.
 */
using System.Collections.Generic;

namespace ParameterStructure.EXCEL
{
    /// <summary>
    /// The record of one run of <see cref="ExcelTool.MapToInput"/>: which rules were applied to which elements
    /// and where their values were written
    /// </summary>
    public class ExcelMappingTrace
    {
        /// <summary>
        /// The steps, in the order they happened
        /// </summary>
        public List<ExcelMappingTraceStep> Trace { get; } = new List<ExcelMappingTraceStep>();

        internal void RuleStart(int level, ExcelMappingNode rule, string elementName)
        {
            // A null elementName sets IsElementInvolved to false, and the info text records
            // whether the rule was active.
            this.Trace.Add(new ExcelMappingTraceStep(level, rule.NodeName, true, false, true, elementName != null, elementName,
                rule.NodeIsActive ? "rule applied" : "rule inactive"));
        }

        internal void RuleEnd(int level, ExcelMappingNode rule, int applications)
        {
            // The count goes into the info text, so 3 gives "3 application(s)".
            this.Trace.Add(new ExcelMappingTraceStep(level, rule.NodeName, false, true, true, false, null,
                string.Format("{0} application(s)", applications)));
        }

        internal void ElementStart(int level, ExcelMappingNode rule, string elementName)
        {
            this.Trace.Add(new ExcelMappingTraceStep(level, rule.NodeName, true, false, false, true, elementName, "child rules"));
        }

        internal void ElementEnd(int level, ExcelMappingNode rule, string elementName)
        {
            this.Trace.Add(new ExcelMappingTraceStep(level, rule.NodeName, false, true, false, true, elementName, string.Empty));
        }

        internal void Element(int level, ExcelMappingNode rule, string elementName, string info)
        {
            // Neither start nor end is set, so this step opens and closes no recursion.
            this.Trace.Add(new ExcelMappingTraceStep(level, rule.NodeName, false, false, false, true, elementName, info));
        }
    }
}
