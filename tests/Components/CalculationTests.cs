/*
 * Tests calculations over component parameters: running all calculation chains of a component in
 * dependency order, parsing and evaluating expressions, reporting bad expressions and bindings,
 * evaluating multi value expression trees on matrices, reading a table range into a multi value
 * calculation, and running a calculator component through a mapping. Components and parameters
 * come from the statically imported ComponentTestData helpers. Results are read from ValueCurrent
 * of the return parameters after Calculate, ExecuteAllCalculationChains or EvaluateAllMappings.
 */
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Calculations;
using ParameterStructure.Component;
using ParameterStructure.Mapping;
using ParameterStructure.Parameter;
using ParameterStructure.Values;
using SIMULTAN.Util;
using Xunit;
using static Tests.Components.ComponentTestData;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace Tests.Components
{
    public class CalculationTests
    {
        [Fact]
        public void ComponentCalculation_ComputesReturnValuesFromInputs_InDependencyOrder()
        {
            var factory = NewFactory();
            var building = Root(factory, "Building");
            var a = Param(building, "a", 2.0);
            var b = Param(building, "b", 3.0);
            var area = Param(building, "area", 0.0);
            var cost = Param(building, "cost", 0.0);

            // Added first, but reads the result of the second calculation
            var costCalc = ComponentCalculations.CreateEmptyCalculation(building, "cost", Admin);
            costCalc.Expression = "area * 10 + 1";
            costCalc.InputParams["area"] = area;
            costCalc.ReturnParams["out01"] = cost;

            var areaCalc = ComponentCalculations.CreateEmptyCalculation(building, "area", Admin);
            areaCalc.Expression = "a * b";
            areaCalc.InputParams["a"] = a;
            areaCalc.InputParams["b"] = b;
            areaCalc.ReturnParams["out01"] = area;

            // the overload without dispatcher (whose type does not exist on .NET 10) runs the same chains as the component list's
            var failed = ComponentCalculations.ExecuteAllCalculationChains(building, true);

            // The returned list holds the calculations that failed; it is empty when every chain
            // ran.
            Assert.Empty(failed);
            Assert.Equal(6.0, area.ValueCurrent);
            Assert.Equal(61.0, cost.ValueCurrent);
            Assert.Equal(CalculationValidity.Valid, areaCalc.State);
        }

        [Fact]
        public void Expression_FollowsPrecedenceFunctionsAndConstants()
        {
            var component = Root(NewFactory(), "c");
            var x = Param(component, "x", 4.0);
            var result = Param(component, "r", 0.0);
            var calc = new Calculation("calc", "x");
            component.ContainedCalculations.Add(calc);
            // The return parameter stays bound across all cases; only the expression and input
            // bindings change.
            calc.ReturnParams.Add("out01", result);

            (string expression, double expected)[] cases =
            {
                ("-x^2 + 2 * 3", -10.0),
                ("2^3^2", 512.0),
                ("(x - 1) / 2", 1.5),
                ("sqrt(x) + max(1, 5) + min(x, 1)", 8.0),
                ("2.5e1 * pi / pi", 25.0),
            };
            foreach (var (expression, expected) in cases)
            {
                calc.Expression = expression;
                // Setting an expression leaves new symbols unbound, so every symbol is bound to x
                // again before calculating; "2^3^2" has none.
                foreach (var symbol in calc.InputParams.Keys.ToList())
                    calc.InputParams[symbol] = x;
                Assert.True(calc.Calculate(null, null), expression);
                // Compared to ten decimal places, since sqrt and pi give floating point results.
                Assert.Equal(expected, result.ValueCurrent, 10);
            }
        }

        [Fact]
        public void BadExpression_IsReported_AndCalculationDoesNotRun()
        {
            var component = Root(NewFactory(), "c");
            var a = Param(component, "a", 1.0);
            var result = Param(component, "r", 42.0);
            var calc = new Calculation("calc", "a + 1");
            component.ContainedCalculations.Add(calc);
            calc.InputParams["a"] = a;
            calc.ReturnParams.Add("out01", result);

            // An unclosed bracket: the state gets InvalidExpression, an error message is set, and
            // no multi value tree is built.
            calc.Expression = "a * (b + ";

            Assert.True(calc.State.HasFlag(CalculationValidity.InvalidExpression));
            Assert.NotNull(calc.ErrorMessage);
            Assert.Null(calc.MultiValueCalculation);
            Assert.False(calc.Calculate(null, null));
            // The failed run leaves the return parameter at its old 42.
            Assert.Equal(42.0, result.ValueCurrent);
            // The bindings of the last valid expression stay
            Assert.Same(a, calc.InputParams["a"]);

            // An empty text, a trailing operator, an unknown character, an unknown function and
            // min with one argument are each rejected.
            foreach (var bad in new[] { "", "1 +", "a $ 2", "unknown(a)", "min(a)" })
            {
                calc.Expression = bad;
                Assert.True(calc.State.HasFlag(CalculationValidity.InvalidExpression), bad);
            }

            // A valid expression: new symbols are unbound, known ones keep their binding, others are dropped
            calc.Expression = "a + c";
            Assert.False(calc.State.HasFlag(CalculationValidity.InvalidExpression));
            Assert.True(calc.State.HasFlag(CalculationValidity.UnboundParameterError));
            // Keys follow the order of the symbols in the expression.
            Assert.Equal(new[] { "a", "c" }, calc.InputParams.Keys.ToArray());
            Assert.Same(a, calc.InputParams["a"]);
            Assert.Null(calc.InputParams["c"]);
            Assert.False(calc.Calculate(null, null));
            // The run fails because c is unbound, and the message names c.
            Assert.Contains("c", calc.ErrorMessage);
        }

        [Fact]
        public void ValidateCalculationParameters_RejectsInvalidBindings()
        {
            var factory = NewFactory();
            var root = Root(factory, "root");
            var other = Root(factory, "other");
            var a = Param(root, "a", 1.0);
            var b = Param(root, "b", 1.0);
            var outside = Param(other, "o", 1.0);
            var output = Param(root, "out", 0.0);
            // out may only be written and in only read, which the WrongDirection cases below rely
            // on.
            output.Propagation = InfoFlow.Output;
            var input = Param(root, "in", 0.0);
            input.Propagation = InfoFlow.Input;

            var first = new Calculation("first", "a");
            root.ContainedCalculations.Add(first);
            first.InputParams["a"] = a;
            first.ReturnParams.Add("out01", b);
            var second = new Calculation("second", "x");
            root.ContainedCalculations.Add(second);

            // Validates second with x bound as its input and out01 as its return, within root.
            CalculationValidationState Check(ParameterType x, ParameterType ret) =>
                ComponentCalculations.ValidateCalculationParameters(root, second,
                    new Dictionary<string, ParameterType> { { "x", x } }, new Dictionary<string, ParameterType> { { "out01", ret } });

            // b is read and output is written, both in root and in the right direction.
            Assert.Equal(CalculationValidationState.Valid, Check(b, output));
            // A parameter of another root component lies outside root's subtree.
            Assert.Equal(CalculationValidationState.NotInSubtree, Check(outside, output));
            // Reading an Output parameter is wrong, and so is writing to an Input parameter (next
            // line).
            Assert.Equal(CalculationValidationState.WrongDirection, Check(output, a));
            Assert.Equal(CalculationValidationState.WrongDirection, Check(b, input));
            Assert.Equal(CalculationValidationState.InputSameAsOutput, Check(a, a));
            // b is already the return of first, so a second calculation may not write it too.
            Assert.Equal(CalculationValidationState.DublicateReturnParam, Check(a, b));
            // second would write a, which first reads to write b, which second reads
            Assert.Equal(CalculationValidationState.CausesLoop, Check(b, a));
        }

        [Fact]
        public void MultiValueStep_EvaluatesMatricesAndRecordsSteps()
        {
            var tree = ExpressionParser.Parse("a * b + 1");
            var values = new Dictionary<string, double[,]>
            {
                { "a", new double[,] { { 1, 2 }, { 3, 4 } } },
                { "b", new double[,] { { 10 }, { 100 } } },
            };

            // Each symbol's matrix is taken from the dictionary through the given function.
            var step = tree.Evaluate(s => values[s]);

            // Element-wise product with the column vector repeated, then the scalar added
            Assert.Equal(new double[,] { { 11, 21 }, { 301, 401 } }, step.Matrix);
            // Five steps: the addition, the constant 1, the product, b and a; Flatten lists a node
            // before its operands and the right operand before the left.
            Assert.Equal(5, step.GetNrContainedSteps());
            List<MultiValueCalculationStep> steps = null;
            step.Flatten(ref steps);
            Assert.Equal(new[] { "Add", "1", "Multiply", "b", "a" }, steps.Select(x => x.Operation).ToArray());
            // Result holds the matrix row by row, so index 1 is the second row.
            Assert.Equal(new List<double> { 301, 401 }, step.Result[1]);

            // The operation of a node can be switched to a matrix operation
            var product = (MultiValueExpressionBinary)((MultiValueExpressionBinary)tree).Left;
            product.Operation = MultiValueCalculationBinaryOperation.MatrixMultiply;
            // As a matrix product 2x2 times 2x1 gives 1*10 + 2*100 = 210 and 3*10 + 4*100 = 430,
            // and adding 1 gives 211 and 431.
            Assert.Equal(new double[,] { { 211 }, { 431 } }, tree.Evaluate(s => values[s]).Matrix);

            values["b"] = new double[,] { { 1, 2, 3 } };
            // A 2x2 matrix cannot be multiplied by a 1x3 row, so evaluation throws.
            Assert.Throws<MultiValueCalculationException>(() => tree.Evaluate(s => values[s]));
        }

        [Fact]
        public void MultiValueCalculation_ReadsTableRange_AndWritesResultEntries()
        {
            var component = Root(NewFactory(), "c");
            var table = new MultiValueBigTable("t", "-", "-",
                new[] { new MultiValueBigTableHeader("c0", "-"), new MultiValueBigTableHeader("c1", "-") },
                new[] { new MultiValueBigTableHeader("r0", "-"), new MultiValueBigTableHeader("r1", "-"), new MultiValueBigTableHeader("r2", "-") },
                new[] { new[] { 1.0, 5.0 }, new[] { 2.0, 6.0 }, new[] { 3.0, 7.0 } });
            var a = Param(component, "a", 0.0);
            a.MultiValuePointer = table.CreateNewPointer();
            var outs = Enumerable.Range(1, 3).Select(i => Param(component, "o" + i, 0.0)).ToList();

            var calc = new Calculation("vector", "a * 2");
            component.ContainedCalculations.Add(calc);
            calc.IsMultiValueCalculation = true;
            calc.InputParams["a"] = a;
            // The results 10, 12, 14 below are 2 * (5, 6, 7), so the range reads column c1 over
            // all three rows.
            calc.InputParams.GetMetaData("a").Range = new RowColumnRange(0, 1, 0, 1);
            for (int i = 0; i < 3; i++)
                calc.ReturnParams.Add("out0" + (i + 1), outs[i]);

            Assert.True(calc.Calculate(null, null));
            Assert.Equal(new[] { 10.0, 12.0, 14.0 }, outs.Select(x => x.ValueCurrent).ToArray());

            // Without randomization every iteration gives the same result: averaging keeps it, separate results sit side by
            // side (3 x 2), and the return parameters take the entries row by row
            calc.IterationCount = 2;
            Assert.True(calc.Calculate(null, null));
            // Averaging two equal results keeps 10, 12, 14.
            Assert.Equal(new[] { 10.0, 12.0, 14.0 }, outs.Select(x => x.ValueCurrent).ToArray());
            calc.ResultAggregation = ParameterStructure.SimObjects.ResultAggregationMethod.Separate;
            Assert.True(calc.Calculate(null, null));
            // The separate results read row by row as 10, 10, 12, 12, 14, 14, and the three return
            // parameters take the first three.
            Assert.Equal(new[] { 10.0, 10.0, 12.0 }, outs.Select(x => x.ValueCurrent).ToArray());
        }

        [Fact]
        public void CalculatorMapping_RunsTheCalculatorOnTheDataAndWritesTheResultBack()
        {
            var factory = NewFactory();
            var room = Root(factory, "Room");
            var area = Param(room, "A", 12.0);
            var cost = Param(room, "Cost", 0.0);
            var calculator = Root(factory, "Calculator");
            var a = Param(calculator, "a", 0.0);
            var c = Param(calculator, "c", 0.0);
            // The calculator works only on its own parameters a and c; the mapping connects them
            // to the room.
            var calc = ComponentCalculations.CreateEmptyCalculation(calculator, "price", Admin);
            calc.Expression = "a * 10";
            calc.InputParams["a"] = a;
            calc.ReturnParams["out01"] = c;

            var mapping = ComponentMapping.CreateMappingTo(room, "price", calculator);
            mapping.InputMapping.Add(new CalculatorParameterMapping(area, a));
            mapping.OutputMapping.Add(new CalculatorParameterMapping(cost, c));

            // A is copied into a, the calculator computes 12 * 10, and c is copied back into Cost,
            // giving 120; the returned list of failed mappings is empty.
            Assert.Empty(ComponentMapping.EvaluateAllMappings(room, true));
            Assert.Equal(120.0, cost.ValueCurrent);

            // a component cannot be its own calculator: that mapping is reported and not run
            var self = ComponentMapping.CreateMappingTo(room, "self", room);
            Assert.Contains(CalculatorMappingErrors.SelfReference, self.GetErrors(room));
            // Only the self mapping is returned as failed; the price mapping still runs without
            // error.
            Assert.Equal(new[] { self }, ComponentMapping.EvaluateAllMappings(room, true));
        }
    }
}
