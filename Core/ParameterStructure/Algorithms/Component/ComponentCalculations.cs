using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using ParameterStructure.Values;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using ComponentType = ParameterStructure.Component.Component;

namespace ParameterStructure.Algorithms.Component
{
    /// <summary>
    /// Creating, moving, copying, checking and executing the calculations of components
    /// </summary>
    public static class ComponentCalculations
    {
        #region Create, remove, move, copy

        /// <summary>
        /// Creates a calculation with the expression "0" and one unbound return value "out01" in the component
        /// </summary>
        /// <param name="name">The name of the calculation</param>
        /// <returns>The new calculation, or null when the user may not write the component</returns>
        public static Calculation CreateEmptyCalculation(ComponentType component, string name, User user)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (!component.HasAccess(user, ComponentAccessType.Write))
                return null;

            var calculation = new Calculation(name, "0");
            calculation.ReturnParams.Add("out01", null);
            component.ContainedCalculations.Add(calculation);
            component.AccessLocal.RecordWriteAccess(user.Role);
            return calculation;
        }

        /// <summary>
        /// Removes a calculation from its component
        /// </summary>
        /// <returns>False when the role may not write the component or the calculation is not in it</returns>
        public static bool RemoveCalculation(ComponentType component, Calculation calculation, ComponentManagerType role)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (calculation == null) throw new ArgumentNullException(nameof(calculation));
            if (!component.HasAccess(role, ComponentAccessType.Write) || !component.ContainedCalculations.Contains(calculation))
                return false;

            component.ContainedCalculations.Remove(calculation);
            component.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Moves a calculation into another component. Bindings to parameters outside of the new component's subtree are removed.
        /// </summary>
        /// <returns>False when the role may not write both components</returns>
        public static bool MoveCalculation(ComponentType target, Calculation calculation, ComponentManagerType role)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (calculation == null) throw new ArgumentNullException(nameof(calculation));

            var source = calculation.Component;
            if (source == target)
                return true;
            if (!target.HasAccess(role, ComponentAccessType.Write) || (source != null && !source.HasAccess(role, ComponentAccessType.Write)))
                return false;

            source?.ContainedCalculations.Remove(calculation);
            target.ContainedCalculations.Add(calculation);
            UnbindParametersOutsideOfSubtree(calculation);

            source?.AccessLocal.RecordWriteAccess(role);
            target.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Copies a calculation into a component. Bindings to parameters outside of that component's subtree are left unbound.
        /// </summary>
        /// <returns>The copy, or null when the role may not write the component</returns>
        public static Calculation CopyCalculation(ComponentType target, Calculation calculation, ComponentManagerType role)
        {
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (calculation == null) throw new ArgumentNullException(nameof(calculation));
            if (!target.HasAccess(role, ComponentAccessType.Write))
                return null;

            var copy = new Calculation(calculation, p => ComponentStructure.IsInSubtree(p.Component, target) ? p : null);
            target.ContainedCalculations.Add(copy);
            target.AccessLocal.RecordWriteAccess(role);
            return copy;
        }

        /// <summary>
        /// Takes a parameter out of a calculation. As input, every symbol bound to it is replaced in the expression by the
        /// current value of the parameter (<paramref name="replaceWithValue"/>) or by 0; as return value, its entries are
        /// removed.
        /// </summary>
        /// <param name="containingComponent">The component of the parameter</param>
        /// <param name="role">The role of the user</param>
        /// <param name="replaceWithValue">True to keep the value of the parameter as constant, false to use 0</param>
        /// <returns>False when the role may not write the calculation's component</returns>
        public static bool RemoveParameterFromSingleCalculation(ComponentType containingComponent, ComponentManagerType role, Calculation calculation,
            ParameterStructure.Parameter.Parameter parameter, bool replaceWithValue)
        {
            if (calculation == null) throw new ArgumentNullException(nameof(calculation));
            if (parameter == null) throw new ArgumentNullException(nameof(parameter));

            var owner = calculation.Component ?? containingComponent;
            if (owner != null && !owner.HasAccess(role, ComponentAccessType.Write))
                return false;

            foreach (var entry in calculation.ReturnParams.Where(x => x.Value == parameter).ToList())
                calculation.ReturnParams.Remove(entry.Key);

            var symbols = calculation.InputParams.Where(x => x.Value == parameter).Select(x => x.Key).ToList();
            if (symbols.Count > 0)
            {
                double value = replaceWithValue ? parameter.ValueCurrent : 0.0;
                var literal = value.ToString("R", CultureInfo.InvariantCulture);
                if (value < 0 || double.IsNaN(value) || double.IsInfinity(value))
                    literal = "(" + (double.IsNaN(value) ? "0/0" : double.IsInfinity(value) ? (value > 0 ? "1/0" : "-1/0") : literal) + ")";
                calculation.Expression = ReplaceSymbols(calculation.Expression, symbols, literal);
            }

            owner?.AccessLocal.RecordWriteAccess(role);
            return true;
        }

        /// <summary>
        /// Replaces whole-word occurrences of the symbols in an expression
        /// </summary>
        internal static string ReplaceSymbols(string expression, IEnumerable<string> symbols, string replacement)
        {
            var set = new HashSet<string>(symbols);
            var result = new StringBuilder();
            int i = 0;
            while (i < expression.Length)
            {
                char c = expression[i];
                if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '_' || expression[i] == '.'))
                        i++;
                    var word = expression.Substring(start, i - start);
                    result.Append(set.Contains(word) ? replacement : word);
                }
                else if (char.IsDigit(c) || c == '.')
                {
                    int start = i;
                    while (i < expression.Length && (char.IsLetterOrDigit(expression[i]) || expression[i] == '.'
                        || ((expression[i] == '+' || expression[i] == '-') && (expression[i - 1] == 'e' || expression[i - 1] == 'E'))))
                        i++;
                    result.Append(expression, start, i - start);
                }
                else
                {
                    result.Append(c);
                    i++;
                }
            }
            return result.ToString();
        }

        #endregion

        #region Bindings

        /// <summary>
        /// Checks whether a calculation of the component may use the given inputs and return values
        /// </summary>
        /// <param name="component">The component of the calculation</param>
        /// <param name="calculation">The calculation (its own current bindings are replaced by the given ones)</param>
        /// <param name="inputs">Symbol → input parameter (null for unbound)</param>
        /// <param name="returns">Name → return parameter (null for unbound)</param>
        /// <returns>The first problem found, or <see cref="CalculationValidationState.Valid"/></returns>
        public static CalculationValidationState ValidateCalculationParameters(ComponentType component, Calculation calculation,
            IDictionary<string, ParameterStructure.Parameter.Parameter> inputs, IDictionary<string, ParameterStructure.Parameter.Parameter> returns)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            var boundInputs = inputs.Values.Where(x => x != null).ToList();
            var boundReturns = returns.Values.Where(x => x != null).ToList();

            if (boundInputs.Concat(boundReturns).Any(x => !ComponentStructure.IsInSubtree(x.Component, component)))
                return CalculationValidationState.NotInSubtree;

            if (boundInputs.Any(x => x.Propagation == InfoFlow.Output) ||
                boundReturns.Any(x => (x.Propagation & InfoFlow.Output) == 0))
                return CalculationValidationState.WrongDirection;

            if (boundInputs.Intersect(boundReturns).Any())
                return CalculationValidationState.InputSameAsOutput;

            if (boundReturns.Any(x => x.MultiValuePointer != null))
                return CalculationValidationState.ValueFieldAsOutput;

            if (boundReturns.Count != boundReturns.Distinct().Count())
                return CalculationValidationState.DublicateReturnParam;

            var others = GetCalculationsOfTree(component).Where(x => x != calculation).ToList();
            if (others.Any(x => x.ReturnParams.Values.Any(p => p != null && boundReturns.Contains(p))))
                return CalculationValidationState.DublicateReturnParam;

            // A loop exists when a return value of this calculation reaches one of its inputs through other calculations
            var edges = others.Select(x => (x.InputParams.Values.Where(p => p != null).ToList(), x.ReturnParams.Values.Where(p => p != null).ToList())).ToList();
            var reached = new HashSet<ParameterStructure.Parameter.Parameter>(boundReturns);
            bool grown = true;
            while (grown)
            {
                grown = false;
                foreach (var (ins, outs) in edges)
                {
                    if (ins.Any(reached.Contains))
                        foreach (var o in outs)
                            grown |= reached.Add(o);
                }
            }
            if (boundInputs.Any(reached.Contains))
                return CalculationValidationState.CausesLoop;

            return CalculationValidationState.Valid;
        }

        /// <summary>
        /// Removes every binding of the calculation to one of the parameters
        /// </summary>
        internal static void UnbindParameters(Calculation calculation, ICollection<ParameterStructure.Parameter.Parameter> parameters)
        {
            foreach (var entry in calculation.InputParams.ToList())
                if (entry.Value != null && parameters.Contains(entry.Value))
                    calculation.InputParams[entry.Key] = null;
            foreach (var entry in calculation.ReturnParams.ToList())
                if (entry.Value != null && parameters.Contains(entry.Value))
                    calculation.ReturnParams[entry.Key] = null;
        }

        /// <summary>
        /// Removes the bindings of the calculation to parameters that are not in the subtree of its component
        /// </summary>
        internal static void UnbindParametersOutsideOfSubtree(Calculation calculation)
        {
            var owner = calculation.Component;
            var outside = calculation.InputParams.Values.Concat(calculation.ReturnParams.Values)
                .Where(x => x != null && !ComponentStructure.IsInSubtree(x.Component, owner)).ToList();
            if (outside.Count > 0)
                UnbindParameters(calculation, outside);
        }

        /// <summary>
        /// Checks the calculations of the component and of all its parents after the subtree changed
        /// </summary>
        internal static void UnbindParametersOutsideOfSubtrees(ComponentType component)
        {
            for (var current = component; current != null; current = current.Parent)
                foreach (var calc in current.ContainedCalculations.ToList())
                    UnbindParametersOutsideOfSubtree(calc);
        }

        private static IEnumerable<Calculation> GetCalculationsOfTree(ComponentType component)
        {
            return ComponentStructure.GetSubtree(ComponentStructure.GetRoot(component)).SelectMany(x => x.ContainedCalculations);
        }

        #endregion

        #region Execution

        /// <summary>
        /// Executes the calculations of the component (and of its sub-components) in the order of their dependencies: a
        /// calculation that reads a parameter written by another one runs after it. Calculations in a loop run in the order
        /// of the components.
        /// </summary>
        /// <param name="recursive">True to include the calculations of all sub-components</param>
        /// <param name="random">Random source for randomized multi-value inputs; null for a new one</param>
        /// <param name="valueFactory">Receives the value tables that multi-value calculations create; may be null</param>
        /// <param name="dispatcher">When given, the calculations run on the thread of this dispatcher</param>
        /// <returns>The calculations that failed (invalid, unbound or not evaluable)</returns>
        public static List<Calculation> ExecuteAllCalculationChains(ComponentType component, bool recursive, Random random,
            MultiValueFactory valueFactory, Dispatcher dispatcher)
        {
            if (dispatcher != null && !dispatcher.CheckAccess())
                return dispatcher.Invoke(() => CalculateAll(component, recursive, random, valueFactory));
            return CalculateAll(component, recursive, random, valueFactory);
        }

        /// <summary>
        /// Executes the calculations of the component (and of its sub-components) in the order of their dependencies, see
        /// <see cref="ExecuteAllCalculationChains(ComponentType, bool, Random, MultiValueFactory, Dispatcher)"/>
        /// </summary>
        /// <param name="recursive">True to include the calculations of all sub-components</param>
        public static List<Calculation> ExecuteAllCalculationChains(ComponentType component, bool recursive)
        {
            return CalculateAll(component, recursive, null, null);
        }

        /// <summary>
        /// Executes calculations in the order of their dependencies
        /// </summary>
        private static List<Calculation> CalculateAll(ComponentType component, bool recursive, Random random, MultiValueFactory valueFactory)
        {
            if (component == null) throw new ArgumentNullException(nameof(component));
            if (random == null) random = new Random();

            var calculations = (recursive ? ComponentStructure.GetSubtree(component) : new[] { component })
                .SelectMany(x => x.ContainedCalculations).ToList();

            var failed = new List<Calculation>();
            foreach (var calc in OrderByDependencies(calculations))
            {
                if (!calc.Calculate(random, valueFactory))
                    failed.Add(calc);
            }
            return failed;
        }

        /// <summary>
        /// Sorts calculations so that every calculation comes after those that write its inputs
        /// </summary>
        public static List<Calculation> OrderByDependencies(IEnumerable<Calculation> calculations)
        {
            var remaining = calculations.ToList();
            var result = new List<Calculation>();
            while (remaining.Count > 0)
            {
                var ready = remaining.FirstOrDefault(c => !remaining.Any(o => o != c &&
                    o.ReturnParams.Values.Any(p => p != null && c.InputParams.Values.Contains(p))));
                if (ready == null)
                    ready = remaining[0];
                result.Add(ready);
                remaining.Remove(ready);
            }
            return result;
        }

        #endregion
    }
}
