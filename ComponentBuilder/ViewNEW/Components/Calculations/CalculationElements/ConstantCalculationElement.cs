using ParameterStructure.Calculations;
using ParameterStructure.Parameter;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System.Runtime.Remoting;

namespace ComponentBuilder.ViewNEW.Components.Calculations.CalculationElements
{
    /// <summary>
    /// Represents a constant value in an <see cref="Calculation"/>
    /// </summary>
    public class ConstantCalculationElement : BaseCalculationElement
    {
        /// <summary>
        /// The represented <see cref="MultiValueExpressionDoubleConstant"/>
        /// </summary>
        public MultiValueExpressionDoubleConstant Operand { get; }

        /// <summary>
        /// The displayed value of the constant
        /// </summary>
        public double Value => Operand.Value;

        /// <summary>
        /// Value reads the operand on each access, so edits to the node show through. No change
        /// notification is raised for them.
        /// </summary>
        public ConstantCalculationElement(MultiValueExpressionDoubleConstant operand, Calculation calculation)
            : base(calculation)
        {
            this.Operand = operand;
        }
    }
}
