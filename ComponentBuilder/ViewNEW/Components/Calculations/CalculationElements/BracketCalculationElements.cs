/*
 * Opening and closing bracket elements hold nothing beyond their calculation. The window view
 * model creates them in pairs and links each to its partner through HighlightElements, so
 * highlighting one highlights the other.
 */
using ParameterStructure.Calculations;
using ParameterStructure.Parameter;
using SIMULTAN.UI;
using SIMULTAN.Util;

namespace ComponentBuilder.ViewNEW.Components.Calculations.CalculationElements
{
    /// <summary>
    /// Displayes a closing bracket
    /// </summary>
    public class ClosingBracketCalculationElement : BaseCalculationElement
    {
        public ClosingBracketCalculationElement(Calculation calculation) : base(calculation)
        {
        }
    }

    /// <summary>
    /// Displayes an opening bracket
    /// </summary>
    public class OpeningBracketCalculationElement : BaseCalculationElement
    {
        public OpeningBracketCalculationElement(Calculation calculation) : base(calculation)
        {
        }
    }
}
