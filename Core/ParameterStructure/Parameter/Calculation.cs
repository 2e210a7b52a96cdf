using ParameterStructure.Calculations;
using ParameterStructure.SimObjects;
using ParameterStructure.Values;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using ComponentType = ParameterStructure.Component.Component;

namespace ParameterStructure.Parameter
{
    /// <summary>
    /// A calculation of a component: an expression over symbols. <see cref="InputParams"/> binds each symbol of the
    /// expression to a parameter, <see cref="Calculate"/> evaluates the expression with the values of these parameters
    /// and writes the result into the parameters of <see cref="ReturnParams"/>.
    /// A multi-value calculation (<see cref="IsMultiValueCalculation"/>) works on matrices: inputs that point into a value
    /// table contribute the block of the table chosen in their <see cref="CalculationParameterMetaData"/>.
    /// </summary>
    public class Calculation : PropertyChangedBase
    {
        private static long nextId = 0;

        #region Properties

        /// <summary>
        /// The id of the calculation, unique among all calculations
        /// </summary>
        public long ID { get; internal set; }

        private string name;
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }

        private string expression;
        /// <summary>
        /// The expression. Setting it parses it: the symbols of a valid expression become the keys of
        /// <see cref="InputParams"/> (new symbols unbound, bindings of remaining symbols kept, others removed). An expression
        /// that cannot be parsed sets <see cref="CalculationValidity.InvalidExpression"/> and <see cref="ErrorMessage"/>.
        /// </summary>
        public string Expression
        {
            get { return this.expression; }
            set
            {
                if (this.expression != value)
                {
                    this.expression = value;
                    this.ParseExpression();
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The symbols of the expression and the parameters bound to them
        /// </summary>
        public CalculationParameterCollection InputParams { get; }

        /// <summary>
        /// The names of the results and the parameters that receive the result
        /// </summary>
        public CalculationParameterCollection ReturnParams { get; }

        private ComponentType component;
        /// <summary>
        /// The component that contains the calculation
        /// </summary>
        public ComponentType Component
        {
            get { return this.component; }
            internal set { this.SetProperty(ref this.component, value); }
        }

        private CalculationValidity state;
        /// <summary>
        /// The problems of the calculation
        /// </summary>
        public CalculationValidity State
        {
            get { return this.state; }
            private set { this.SetProperty(ref this.state, value); }
        }

        private string errorMessage;
        /// <summary>
        /// Why the expression cannot be parsed or the last evaluation failed; null when there is no problem
        /// </summary>
        public string ErrorMessage
        {
            get { return this.errorMessage; }
            private set { this.SetProperty(ref this.errorMessage, value); }
        }

        private MultiValueExpression multiValueCalculation;
        /// <summary>
        /// The expression tree; null while the expression is invalid. The operations of its nodes may be changed to
        /// matrix operations for multi-value calculations.
        /// </summary>
        public MultiValueExpression MultiValueCalculation
        {
            get { return this.multiValueCalculation; }
            private set { this.SetProperty(ref this.multiValueCalculation, value); }
        }

        private bool isMultiValueCalculation;
        /// <summary>
        /// When set, inputs with value tables contribute matrices instead of single values
        /// </summary>
        public bool IsMultiValueCalculation
        {
            get { return this.isMultiValueCalculation; }
            set { this.SetProperty(ref this.isMultiValueCalculation, value); }
        }

        private ResultAggregationMethod resultAggregation = ResultAggregationMethod.Average;
        /// <summary>
        /// How the results of several iterations are combined
        /// </summary>
        public ResultAggregationMethod ResultAggregation
        {
            get { return this.resultAggregation; }
            set { this.SetProperty(ref this.resultAggregation, value); }
        }

        private bool overrideResult;
        /// <summary>
        /// For multi-value calculations: when set, a return parameter that points into a value table receives the whole
        /// result matrix (the table is resized to the result and overwritten); a return parameter without value field gets a
        /// new table with the result when a value factory is given to <see cref="Calculate(Random, MultiValueFactory)"/>.
        /// Otherwise the i-th return parameter receives the i-th entry of the result (row by row).
        /// </summary>
        public bool OverrideResult
        {
            get { return this.overrideResult; }
            set { this.SetProperty(ref this.overrideResult, value); }
        }

        private int iterationCount = 1;
        /// <summary>
        /// How often a multi-value calculation is evaluated (useful with randomized inputs); at least 1
        /// </summary>
        public int IterationCount
        {
            get { return this.iterationCount; }
            set
            {
                int v = Math.Max(1, value);
                if (this.iterationCount != v)
                {
                    this.iterationCount = v;
                    this.NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The steps of the last successful evaluation (of its last iteration)
        /// </summary>
        public MultiValueCalculationStep LastCalculationSteps { get; private set; }

        #endregion

        #region Constructors

        public Calculation(string name, string expression)
        {
            this.ID = Interlocked.Increment(ref nextId);
            this.name = name;
            this.InputParams = new CalculationParameterCollection();
            this.ReturnParams = new CalculationParameterCollection();
            this.InputParams.CollectionChanged += this.Params_CollectionChanged;
            this.ReturnParams.CollectionChanged += this.Params_CollectionChanged;

            this.expression = expression;
            this.ParseExpression();
        }

        /// <summary>
        /// Copies a calculation; every bound parameter is replaced by the result of <paramref name="mapParameter"/>
        /// (e.g. the corresponding parameter of a copied component, or null to unbind).
        /// </summary>
        /// <param name="original">The calculation to copy</param>
        /// <param name="mapParameter">Maps the bindings of the original to the bindings of the copy</param>
        public Calculation(Calculation original, Func<Parameter, Parameter> mapParameter)
            : this(original?.Name, original?.Expression)
        {
            if (mapParameter == null)
                throw new ArgumentNullException(nameof(mapParameter));
            this.isMultiValueCalculation = original.isMultiValueCalculation;
            this.resultAggregation = original.resultAggregation;
            this.overrideResult = original.overrideResult;
            this.iterationCount = original.iterationCount;
            if (original.MultiValueCalculation != null)
                this.MultiValueCalculation = original.MultiValueCalculation.Clone();

            foreach (var entry in original.InputParams)
                this.InputParams[entry.Key] = entry.Value == null ? null : mapParameter(entry.Value);
            foreach (var entry in original.ReturnParams)
                this.ReturnParams[entry.Key] = entry.Value == null ? null : mapParameter(entry.Value);
            this.InputParams.CopyMetaData(original.InputParams);
        }

        #endregion

        #region Evaluation

        /// <summary>
        /// Evaluates the expression and writes the result into the return parameters.
        /// </summary>
        /// <param name="random">Random source for randomized inputs; null for a new one</param>
        /// <param name="valueFactory">Receives a new value table for a matrix result when <see cref="OverrideResult"/> is set and
        /// the return parameter points into no table; may be null</param>
        /// <returns>True on success; false when the expression is invalid, a symbol is unbound or the operands do not
        /// fit (see <see cref="ErrorMessage"/>)</returns>
        public bool Calculate(Random random, MultiValueFactory valueFactory)
        {
            if (random == null)
                random = new Random();
            if (this.State.HasFlag(CalculationValidity.InvalidExpression) || this.MultiValueCalculation == null)
                return false;
            if (this.State.HasFlag(CalculationValidity.UnboundParameterError))
            {
                this.ErrorMessage = string.Format("Unbound symbols: {0}", string.Join(", ", this.InputParams.Where(x => x.Value == null).Select(x => x.Key)));
                return false;
            }

            try
            {
                double[,] result;
                if (!this.IsMultiValueCalculation)
                {
                    var step = this.MultiValueCalculation.Evaluate(this.ScalarValue);
                    result = step.Matrix;
                    this.LastCalculationSteps = step;
                }
                else
                {
                    var iterations = new List<double[,]>();
                    for (int i = 0; i < this.IterationCount; i++)
                    {
                        var step = this.MultiValueCalculation.Evaluate(symbol => this.MatrixValue(symbol, random));
                        iterations.Add(step.Matrix);
                        this.LastCalculationSteps = step;
                    }
                    result = this.Aggregate(iterations);
                }

                this.WriteResult(result, valueFactory);
                this.ErrorMessage = null;
                return true;
            }
            catch (MultiValueCalculationException e)
            {
                this.ErrorMessage = e.Message;
                return false;
            }
        }

        private double[,] ScalarValue(string symbol)
        {
            if (this.InputParams.TryGetValue(symbol, out var parameter) && parameter != null)
                return new double[,] { { parameter.ValueCurrent } };
            return null;
        }

        private double[,] MatrixValue(string symbol, Random random)
        {
            if (!this.InputParams.TryGetValue(symbol, out var parameter) || parameter == null)
                return null;

            var metaData = this.InputParams.GetMetaData(symbol);
            var source = parameter.GetReferencedParameter() ?? parameter;
            double[,] values;
            if (source.MultiValuePointer != null && source.MultiValuePointer.ValueField is MultiValueBigTable table)
                values = table.GetRange(metaData.Clip(table.Count(0), table.Count(1)));
            else
                values = new double[,] { { parameter.ValueCurrent } };

            if (metaData.IsRandomized)
            {
                for (int r = 0; r < values.GetLength(0); r++)
                    for (int c = 0; c < values.GetLength(1); c++)
                        values[r, c] = metaData.Randomize(values[r, c], random);
            }
            return values;
        }

        private double[,] Aggregate(List<double[,]> iterations)
        {
            if (iterations.Count == 1)
                return iterations[0];

            if (this.ResultAggregation == ResultAggregationMethod.Separate)
            {
                var result = iterations[0];
                for (int i = 1; i < iterations.Count; i++)
                    result = MatrixOperations.Apply(MultiValueCalculationBinaryOperation.MatrixConcat, result, iterations[i]);
                return result;
            }

            var sum = iterations[0];
            for (int i = 1; i < iterations.Count; i++)
                sum = MatrixOperations.Apply(MultiValueCalculationBinaryOperation.Add, sum, iterations[i]);
            return MatrixOperations.Apply(MultiValueCalculationBinaryOperation.Divide, sum, new double[,] { { iterations.Count } });
        }

        private void WriteResult(double[,] result, MultiValueFactory valueFactory)
        {
            var entries = MatrixOperations.Flatten(result);
            int rows = result.GetLength(0), columns = result.GetLength(1);
            int index = 0;
            foreach (var entry in this.ReturnParams.ToList())
            {
                var target = entry.Value;
                if (target != null)
                {
                    bool writeTable = this.IsMultiValueCalculation && this.OverrideResult && rows > 0 && columns > 0;
                    if (writeTable && target.MultiValuePointer?.ValueField is MultiValueBigTable table)
                    {
                        table.Resize(rows, columns, double.NaN);
                        for (int r = 0; r < rows; r++)
                            for (int c = 0; c < columns; c++)
                                table[r, c] = result[r, c];
                    }
                    else if (writeTable && target.MultiValuePointer == null && valueFactory != null && (rows > 1 || columns > 1))
                    {
                        var columnHeaders = Enumerable.Range(1, columns).Select(x => new MultiValueBigTableHeader(x.ToString(), target.Unit));
                        var rowHeaders = Enumerable.Range(1, rows).Select(x => new MultiValueBigTableHeader(x.ToString(), string.Empty));
                        var values = Enumerable.Range(0, rows).Select(r => Enumerable.Range(0, columns).Select(c => result[r, c]).ToList()).ToList();
                        var newTable = new MultiValueBigTable(this.Name + "." + entry.Key, target.Unit, string.Empty, columnHeaders, rowHeaders, values);
                        valueFactory.Add(newTable);
                        target.MultiValuePointer = newTable.CreateNewPointer();
                    }
                    else if (!this.IsMultiValueCalculation)
                        target.ValueCurrent = entries.Count > 0 ? entries[0] : double.NaN;
                    else
                        target.ValueCurrent = index < entries.Count ? entries[index] : double.NaN;
                }
                index++;
            }
        }

        #endregion

        #region State

        private void ParseExpression()
        {
            try
            {
                var tree = ExpressionParser.Parse(this.expression);
                var symbols = tree.GetSymbols();

                foreach (var key in this.InputParams.Keys.ToList())
                    if (!symbols.Contains(key))
                        this.InputParams.Remove(key);
                foreach (var symbol in symbols)
                    if (!this.InputParams.ContainsKey(symbol))
                        this.InputParams.Add(symbol, null);

                this.ErrorMessage = null;
                this.MultiValueCalculation = tree;
            }
            catch (ExpressionParseException e)
            {
                this.ErrorMessage = e.Message;
                this.MultiValueCalculation = null;
            }
            this.UpdateState();
        }

        private void Params_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.UpdateState();
        }

        private void UpdateState()
        {
            var result = CalculationValidity.Valid;
            if (this.MultiValueCalculation == null)
                result |= CalculationValidity.InvalidExpression;
            if (this.InputParams.Any(x => x.Value == null))
                result |= CalculationValidity.UnboundParameterError;
            if (!this.ReturnParams.Any(x => x.Value != null))
                result |= CalculationValidity.NoReturnParameter;
            this.State = result;
        }

        #endregion

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.Name + ": " + this.Expression;
        }
    }
}
