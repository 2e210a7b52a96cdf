namespace ParameterStructure.EXCEL
{
    /// <summary>
    /// What an <see cref="ExcelMappingNode"/> writes to the sheet
    /// </summary>
    public enum MappingSubject
    {
        /// <summary>
        /// Components found from the component the rule is applied to (see <see cref="TraversalStrategy"/>)
        /// </summary>
        Component,
        /// <summary>
        /// The parameters of the component
        /// </summary>
        Parameter,
        /// <summary>
        /// The calculations of the component
        /// </summary>
        Function,
        /// <summary>
        /// The geometric relationships (instances) of the component
        /// </summary>
        Geometry,
        /// <summary>
        /// The geometric relationships (instances) of the component, written with their transformation properties
        /// </summary>
        GeometryTransformation,
        /// <summary>
        /// The running number of the application of the parent rule (1 for the first application)
        /// </summary>
        Order,
        /// <summary>
        /// The names of the sub-components of the component, one cell each
        /// </summary>
        List,
        /// <summary>
        /// The geometric relationships (instances) of the component
        /// </summary>
        GeometricRelationship,
    }
}
