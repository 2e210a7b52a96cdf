namespace ParameterStructure.EXCEL
{
    /// <summary>
    /// Which components a rule with <see cref="MappingSubject.Component"/> handles, starting from the component
    /// the rule is applied to
    /// </summary>
    public enum TraversalStrategy
    {
        /// <summary>
        /// The components above the component: its parent, the parent's parent, ..., nearest first
        /// </summary>
        Ancestors,
        /// <summary>
        /// The sub-components of the component
        /// </summary>
        Children,
        /// <summary>
        /// The component itself
        /// </summary>
        None,
    }
}
