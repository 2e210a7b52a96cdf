/*
 * Checks the elements that MultiValueCalculationWindowVM builds from a calculation's expression:
 * the order of operators, variables, constants and brackets, how highlighting one element spreads
 * to its partners, the IsReset flag on binary operations, rebuilding after an expression change,
 * and the table or scalar preview of a variable. Each test builds its own component and
 * calculation through NewCalculation, and Table makes a big table whose cell values encode their
 * own position.
 */
using ComponentBuilder.ViewNEW.Components.Calculations;
using ParameterStructure.Algorithms.Component;
using ComponentBuilder.ViewNEW.Components.Calculations.CalculationElements;
using ParameterStructure.Calculations;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using Xunit;
using ComponentType = ParameterStructure.Component.Component;

namespace Tests.App.Components
{
    /// <summary>
    /// The elements that the multi value calculation window builds from the expression tree of a calculation
    /// </summary>
    public class CalculationElementTests
    {
        /// <summary>
        /// Creates an empty component in Admin mode and adds the calculation to it. For each input
        /// it creates a parameter named after the symbol, adds it to the component and binds it to
        /// that symbol in InputParams, so every symbol of the expression is bound before the view
        /// model is built.
        /// </summary>
        private static (ComponentType component, Calculation calculation) NewCalculation(string expression, params (string symbol, double value)[] inputs)
        {
            var factory = new ComponentFactory(ComponentManagerType.Admin);
            var component = factory.CreateEmptyComponent(true, true, null);
            var calculation = new Calculation("calc", expression);
            component.ContainedCalculations.Add(calculation);
            foreach (var (symbol, value) in inputs)
            {
                var parameter = new Parameter(symbol, "-", value, ParameterOperations.All);
                ComponentParameters.AddParameter(component, parameter, ComponentManagerType.Admin);
                calculation.InputParams[symbol] = parameter;
            }
            return (component, calculation);
        }

        /// <summary>
        /// Cell (r, c) holds r * 100 + c, so a value shows where it came from: row 9, column 2
        /// holds 902. Column c is named "c" + c with unit "u" + c, and every row has unit "-".
        /// </summary>
        private static MultiValueBigTable Table(int rows, int columns)
        {
            return new MultiValueBigTable("t", "-", "-",
                Enumerable.Range(0, columns).Select(c => new MultiValueBigTableHeader("c" + c, "u" + c)),
                Enumerable.Range(0, rows).Select(r => new MultiValueBigTableHeader("r" + r, "-")),
                Enumerable.Range(0, rows).Select(r => Enumerable.Range(0, columns).Select(c => (double)(r * 100 + c))));
        }

        [Fact]
        public void WindowVM_ShowsExpressionInReadingOrder_WithBracketsAroundNestedFunctions()
        {
            var (_, calculation) = NewCalculation("(a + b) * c", ("a", 1), ("b", 2), ("c", 3));

            // IsMultiValueCalculation is never set in this test, so the assertion below shows that
            // building the view model switches the calculation to multi value.
            var vm = new MultiValueCalculationWindowVM(calculation);

            Assert.True(calculation.IsMultiValueCalculation);
            // For "(a + b) * c" the nested Add under Multiply is written inside brackets, giving
            // the seven elements ( a + b ) * c in reading order.
            Assert.Equal(new[] { typeof(OpeningBracketCalculationElement), typeof(VariableCalculationElement), typeof(BinaryFunctionCalculationElement),
                                 typeof(VariableCalculationElement), typeof(ClosingBracketCalculationElement), typeof(BinaryFunctionCalculationElement),
                                 typeof(VariableCalculationElement) },
                         vm.CalculationElements.Select(x => x.GetType()).ToArray());
            Assert.Equal(new[] { "a", "b", "c" }, vm.CalculationElements.OfType<VariableCalculationElement>().Select(x => x.Parameter).ToArray());
            Assert.Equal(new[] { MultiValueCalculationBinaryOperation.Add, MultiValueCalculationBinaryOperation.Multiply },
                         vm.CalculationElements.OfType<BinaryFunctionCalculationElement>().Select(x => x.Operation).ToArray());
            // The calculation was switched to a multi value calculation, so the operations count as freshly set
            Assert.All(vm.CalculationElements.OfType<BinaryFunctionCalculationElement>(), x => Assert.True(x.IsReset));

            // A bracket lights up its partner
            vm.CalculationElements[0].IsHighlighted = true;
            // Highlighting is linked both ways: setting the opening bracket highlights the closing
            // one at index 4, and clearing the closing one clears the opening one.
            Assert.True(vm.CalculationElements[4].IsHighlighted);
            vm.CalculationElements[4].IsHighlighted = false;
            Assert.False(vm.CalculationElements[0].IsHighlighted);
        }

        [Fact]
        public void WindowVM_UnaryFunction_IsShownBeforeItsBracketedOperand_AndHighlightsWithThem()
        {
            var (_, calculation) = NewCalculation("-a * 2", ("a", 1));
            // Set before the view model is built, so the view model has nothing to switch and the
            // operation at index 4 is not reset, unlike in the first test.
            calculation.IsMultiValueCalculation = true;

            var elements = new MultiValueCalculationWindowVM(calculation).CalculationElements;

            Assert.Equal(new[] { typeof(UnaryFunctionCalculationElement), typeof(OpeningBracketCalculationElement), typeof(VariableCalculationElement),
                                 typeof(ClosingBracketCalculationElement), typeof(BinaryFunctionCalculationElement), typeof(ConstantCalculationElement) },
                         elements.Select(x => x.GetType()).ToArray());
            // The six elements read - ( a ) * 2: the unary minus comes first and its operand is
            // bracketed even though it is a single variable.
            Assert.Equal("-", ((UnaryFunctionCalculationElement)elements[0]).Text);
            Assert.Equal(2.0, ((ConstantCalculationElement)elements[5]).Value);
            Assert.False(((BinaryFunctionCalculationElement)elements[4]).IsReset);

            // Highlighting the unary function lights its two brackets (indices 1 and 3) but not
            // the variable inside them.
            elements[0].IsHighlighted = true;
            Assert.True(elements[1].IsHighlighted);
            Assert.True(elements[3].IsHighlighted);
            Assert.False(elements[2].IsHighlighted);
        }

        [Fact]
        public void WindowVM_RebuildsElementsOnExpressionChange_AndShowsNoneForInvalidExpressions()
        {
            var (_, calculation) = NewCalculation("a + b", ("a", 1), ("b", 2));
            calculation.IsMultiValueCalculation = true;
            var vm = new MultiValueCalculationWindowVM(calculation);
            var changed = new List<string>();
            // Records every property name the view model raises, so the test can check which ones
            // a change on the calculation itself triggers.
            vm.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The expression is changed on the calculation, not on the view model; the view model
            // still rebuilds its element list.
            calculation.Expression = "a * b";

            Assert.Contains(nameof(MultiValueCalculationWindowVM.CalculationElements), changed);
            Assert.Contains(nameof(MultiValueCalculationWindowVM.Expression), changed);
            var binary = Assert.Single(vm.CalculationElements.OfType<BinaryFunctionCalculationElement>());
            Assert.Equal(MultiValueCalculationBinaryOperation.Multiply, binary.Operation);
            // After a rebuild the new operation counts as reset even though the calculation was
            // already multi value before the view model was built.
            Assert.True(binary.IsReset);

            // An expression with a trailing operator is invalid, and the view model then shows no
            // elements at all rather than a partial list.
            calculation.Expression = "a *";

            Assert.False(vm.IsValidExpression);
            Assert.Empty(vm.CalculationElements);
        }

        [Fact]
        public void VariablePreview_ShowsAtMostTenRowsAndColumnsOfATable_AndTheValueOfAScalar()
        {
            var (component, calculation) = NewCalculation("a + s", ("a", 0), ("s", 4.5));
            // Only "a" gets a table of 25 rows and 3 columns; "s" keeps its scalar value 4.5.
            calculation.InputParams["a"].MultiValuePointer = Table(25, 3).CreateNewPointer();
            var elements = new MultiValueCalculationWindowVM(calculation).CalculationElements.OfType<VariableCalculationElement>().ToList();

            // Elements come in expression order, so index 0 is "a". Its preview is cut to 10 of
            // the 25 rows while all 3 columns are shown; Values[9, 2] is 9 * 100 + 2 = 902, and
            // SizeText still reports the full 25 by 3.
            var table = (VariableElementPreviewVM)elements[0].PreviewVM();
            Assert.True(table.IsBound);
            Assert.Equal(10, table.RowHeaders.Count);
            Assert.Equal(("c2", "u2"), table.ColumnHeaders[2]);
            Assert.Equal(10, table.Values.GetLength(0));
            Assert.Equal(3, table.Values.GetLength(1));
            Assert.Equal(902.0, table.Values[9, 2]);
            Assert.Equal(string.Format(SIMULTAN.Lang.CM_MVCALCEDITOR_SIZEFORMAT, 25, 3), table.SizeText);

            // A scalar preview has no row headers and a 1 by 1 value grid holding the parameter's
            // value.
            var scalar = (VariableElementPreviewVM)elements[1].PreviewVM();
            Assert.Null(scalar.RowHeaders);
            Assert.Equal(new double[,] { { 4.5 } }, scalar.Values);
            Assert.Equal("s", scalar.Parameter);
        }
    }
}
