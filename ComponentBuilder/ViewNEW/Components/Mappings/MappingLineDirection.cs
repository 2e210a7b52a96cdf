using SIMULTAN.Exceptions;

namespace ComponentBuilder.ViewNEW.Components.Mappings
{
    /// <summary>
    /// Defines in which direction the mapping colors a <see cref="MappingLineVM"/> as been drawn
    /// </summary>
    public enum MappingLineDirection
    {
        /// <summary>
        /// Direction in which the mapping line is drawn between data and calculator.
        /// </summary>
        DataToCalculator,
        CalculatorToData
    }
}
