/*
 * Builds the fixed set of help pages for the multi-value calculation help window: one general page
 * followed by pages that each pair a localized title with a group of calculation operations. The
 * pages are created once in the constructor and exposed as a list, and nothing here changes them
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using ParameterStructure.Calculations;
using ComponentBuilder.ViewNEW.Components.Calculations.HelpElements;
using ComponentBuilder.ViewNEW.Components.Calculations.CalculationElements;
using SIMULTAN;
using SIMULTAN.UI;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// Holds no state besides the page list, so each instance creates its own new page objects.
    /// </summary>
    public class MultiValueCalculationHelpWindowVM
    {
        /// <summary>
        /// Assigned only in the constructor; the list keeps the order written below.
        /// </summary>
        public List<CalculationHelpPageBaseVM> Groups { get; }

        public MultiValueCalculationHelpWindowVM()
        {
            // The seven operation pages after the general page take their operations as a list of
            // object, so unary and binary operation values can share one page type. Titles come
            // from Lang keys, and no operation is listed on more than one page.
            this.Groups = new List<CalculationHelpPageBaseVM>
            {
                new MultiValueCalculationHelpWindowGeneral(),
                new MultiValueCalculationOperationHelpPageVM(Lang.CM_VECTORCALCHELP_UNARYOPERATIONS, new List<object>()
                {
                    MultiValueCalculationUnaryOperation.FlipAxes,
                    MultiValueCalculationUnaryOperation.NegateValues
                }),
                new MultiValueCalculationOperationHelpPageVM(Lang.CM_VECTORCALCHELP_VECTORMULTIPLICATION, new List<object>()
                {
                    MultiValueCalculationBinaryOperation.Add,
                    MultiValueCalculationBinaryOperation.Subtract,
                    MultiValueCalculationBinaryOperation.Multiply
                }),
                new MultiValueCalculationOperationHelpPageVM(Lang.CM_VECTORCALCHELP_MATRIXMULTIPLICATION, new List<object>
                {
                    MultiValueCalculationBinaryOperation.MatrixMultiply,
                    MultiValueCalculationBinaryOperation.Divide,
                    MultiValueCalculationBinaryOperation.Pow
                }),
                new MultiValueCalculationOperationHelpPageVM(Lang.CM_VECTORCALCHELP_SUMS, new List<object>
                {
                    MultiValueCalculationBinaryOperation.SumProduct,
                    MultiValueCalculationBinaryOperation.CrossRatio,
                    MultiValueCalculationBinaryOperation.CrossDifference,
                }),
                new MultiValueCalculationOperationHelpPageVM(Lang.CM_VECTORCALCHELP_SELECTION, new List<object>
                {
                    MultiValueCalculationBinaryOperation.Conditional,
                    MultiValueCalculationBinaryOperation.Select,
                    MultiValueCalculationBinaryOperation.LookUp
                }),
                new MultiValueCalculationOperationHelpPageVM(Lang.CM_VECTORCALCHELP_CATEGORIES, new List<object>
                {
                    MultiValueCalculationBinaryOperation.EqualsCategory,
                    MultiValueCalculationBinaryOperation.NotEqualsCategory,
                    MultiValueCalculationBinaryOperation.CategoryIsIn,
                    MultiValueCalculationBinaryOperation.CategoryIsNotIn
                }),
                new MultiValueCalculationOperationHelpPageVM(Lang.CM_VECTORCALCHELP_MINMAX, new List<object>
                {
                    MultiValueCalculationBinaryOperation.Max,
                    MultiValueCalculationBinaryOperation.Min,
                }),
            };
        }
    }
}
