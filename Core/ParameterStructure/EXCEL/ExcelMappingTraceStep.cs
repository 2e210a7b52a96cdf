namespace ParameterStructure.EXCEL
{
    /// <summary>
    /// One step of an <see cref="ExcelMappingTrace"/>: a rule starting or ending, the traversal entering or leaving
    /// an element, or an element being handled by a rule
    /// </summary>
    public class ExcelMappingTraceStep
    {
        /// <summary>
        /// Depth of the rule in the rule tree (0 for the rule a component was mapped to)
        /// </summary>
        public int TraversalLevel { get; }

        /// <summary>
        /// The name of the rule
        /// </summary>
        public string RuleName { get; }

        /// <summary>
        /// True when the step starts a recursion (into a rule or into an element)
        /// </summary>
        public bool IsRecursionStart { get; }

        /// <summary>
        /// True when the step ends a recursion (of a rule or of an element)
        /// </summary>
        public bool IsRecursionEnd { get; }

        /// <summary>
        /// True when the recursion is one into the rule tree, False when it is one into an element
        /// </summary>
        public bool IsRecursionInRules { get; }

        /// <summary>
        /// True when the step concerns an element (see <see cref="ElementName"/>)
        /// </summary>
        public bool IsElementInvolved { get; }

        /// <summary>
        /// The name of the element, empty when no element is involved
        /// </summary>
        public string ElementName { get; }

        /// <summary>
        /// What happened to the element
        /// </summary>
        public string TraversedElementInfo { get; }

        /// <summary>
        /// Creates a new step
        /// </summary>
        public ExcelMappingTraceStep(int traversalLevel, string ruleName, bool isRecursionStart, bool isRecursionEnd,
            bool isRecursionInRules, bool isElementInvolved, string elementName, string traversedElementInfo)
        {
            this.TraversalLevel = traversalLevel;
            this.RuleName = ruleName ?? string.Empty;
            this.IsRecursionStart = isRecursionStart;
            this.IsRecursionEnd = isRecursionEnd;
            this.IsRecursionInRules = isRecursionInRules;
            this.IsElementInvolved = isElementInvolved;
            this.ElementName = elementName ?? string.Empty;
            this.TraversedElementInfo = traversedElementInfo ?? string.Empty;
        }
    }
}
