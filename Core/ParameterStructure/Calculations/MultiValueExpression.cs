using ParameterStructure.Parameter;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ParameterStructure.Calculations
{
    /// <summary>
    /// A node of the expression tree of a calculation. Evaluating a node yields a matrix (a scalar is a 1x1 matrix) and the
    /// trace of the evaluation (<see cref="MultiValueCalculationStep"/>).
    /// </summary>
    public abstract class MultiValueExpression : PropertyChangedBase
    {
        /// <summary>
        /// Evaluates the node
        /// </summary>
        /// <param name="symbolValues">Returns the matrix of a symbol (variable)</param>
        /// <returns>The step of this node with its result and the steps of its operands</returns>
        /// <exception cref="MultiValueCalculationException">The operands do not fit the operation or a symbol has no value</exception>
        public abstract MultiValueCalculationStep Evaluate(Func<string, double[,]> symbolValues);

        /// <summary>
        /// Adds the symbols (variables) of this node and its operands to the list, in the order of their appearance
        /// </summary>
        /// <param name="symbols">The list to fill</param>
        public abstract void CollectSymbols(List<string> symbols);

        /// <summary>
        /// Returns a deep copy of the node
        /// </summary>
        public abstract MultiValueExpression Clone();

        /// <summary>
        /// Returns the symbols of the expression in the order of their first appearance
        /// </summary>
        public List<string> GetSymbols()
        {
            var symbols = new List<string>();
            this.CollectSymbols(symbols);
            var distinct = new List<string>();
            foreach (var s in symbols)
                if (!distinct.Contains(s))
                    distinct.Add(s);
            return distinct;
        }
    }

    /// <summary>
    /// A binary operation: <see cref="Left"/> <see cref="Operation"/> <see cref="Right"/>
    /// </summary>
    public class MultiValueExpressionBinary : MultiValueExpression
    {
        /// <summary>
        /// The left operand
        /// </summary>
        public MultiValueExpression Left { get; }

        /// <summary>
        /// The right operand
        /// </summary>
        public MultiValueExpression Right { get; }

        private MultiValueCalculationBinaryOperation operation;
        /// <summary>
        /// The operation; may be changed (for example from element-wise to matrix multiplication)
        /// </summary>
        public MultiValueCalculationBinaryOperation Operation
        {
            get { return this.operation; }
            set { this.SetProperty(ref this.operation, value); }
        }

        /// <summary>
        /// Creates a binary node
        /// </summary>
        public MultiValueExpressionBinary(MultiValueCalculationBinaryOperation operation, MultiValueExpression left, MultiValueExpression right)
        {
            this.operation = operation;
            this.Left = left ?? throw new ArgumentNullException(nameof(left));
            this.Right = right ?? throw new ArgumentNullException(nameof(right));
        }

        /// <inheritdoc/>
        public override MultiValueCalculationStep Evaluate(Func<string, double[,]> symbolValues)
        {
            var left = this.Left.Evaluate(symbolValues);
            var right = this.Right.Evaluate(symbolValues);
            var result = MatrixOperations.Apply(this.Operation, left.Matrix, right.Matrix);
            return new MultiValueCalculationStep(this.Operation.ToString(), result, new List<MultiValueCalculationStep> { left, right });
        }

        /// <inheritdoc/>
        public override void CollectSymbols(List<string> symbols)
        {
            this.Left.CollectSymbols(symbols);
            this.Right.CollectSymbols(symbols);
        }

        /// <inheritdoc/>
        public override MultiValueExpression Clone()
        {
            return new MultiValueExpressionBinary(this.Operation, this.Left.Clone(), this.Right.Clone());
        }
    }

    /// <summary>
    /// An operation with one operand
    /// </summary>
    public class MultiValueExpressionUnary : MultiValueExpression
    {
        public MultiValueExpression Operand { get; }

        private MultiValueCalculationUnaryOperation operation;
        public MultiValueCalculationUnaryOperation Operation
        {
            get { return this.operation; }
            set { this.SetProperty(ref this.operation, value); }
        }

        /// <summary>
        /// Creates a unary node
        /// </summary>
        public MultiValueExpressionUnary(MultiValueCalculationUnaryOperation operation, MultiValueExpression operand)
        {
            this.operation = operation;
            this.Operand = operand ?? throw new ArgumentNullException(nameof(operand));
        }

        /// <inheritdoc/>
        public override MultiValueCalculationStep Evaluate(Func<string, double[,]> symbolValues)
        {
            var operand = this.Operand.Evaluate(symbolValues);
            var result = MatrixOperations.Apply(this.Operation, operand.Matrix);
            return new MultiValueCalculationStep(this.Operation.ToString(), result, new List<MultiValueCalculationStep> { operand });
        }

        /// <inheritdoc/>
        public override void CollectSymbols(List<string> symbols)
        {
            this.Operand.CollectSymbols(symbols);
        }

        /// <inheritdoc/>
        public override MultiValueExpression Clone()
        {
            return new MultiValueExpressionUnary(this.Operation, this.Operand.Clone());
        }
    }

    /// <summary>
    /// A variable; its value is the matrix of the parameter bound to the symbol
    /// </summary>
    public class MultiValueExpressionParameter : MultiValueExpression
    {
        /// <summary>
        /// The name of the variable (a key of the input parameters of the calculation)
        /// </summary>
        public string Symbol { get; }

        /// <summary>
        /// Creates a variable node
        /// </summary>
        public MultiValueExpressionParameter(string symbol)
        {
            this.Symbol = symbol ?? throw new ArgumentNullException(nameof(symbol));
        }

        /// <inheritdoc/>
        public override MultiValueCalculationStep Evaluate(Func<string, double[,]> symbolValues)
        {
            var value = symbolValues(this.Symbol);
            if (value == null)
                throw new MultiValueCalculationException(string.Format(CultureInfo.InvariantCulture, "The symbol {0} has no value", this.Symbol));
            return new MultiValueCalculationStep(this.Symbol, value, new List<MultiValueCalculationStep>());
        }

        /// <inheritdoc/>
        public override void CollectSymbols(List<string> symbols)
        {
            symbols.Add(this.Symbol);
        }

        /// <inheritdoc/>
        public override MultiValueExpression Clone()
        {
            return new MultiValueExpressionParameter(this.Symbol);
        }
    }

    /// <summary>
    /// A constant number
    /// </summary>
    public class MultiValueExpressionDoubleConstant : MultiValueExpression
    {
        public double Value { get; }

        /// <summary>
        /// Creates a constant node
        /// </summary>
        public MultiValueExpressionDoubleConstant(double value)
        {
            this.Value = value;
        }

        /// <inheritdoc/>
        public override MultiValueCalculationStep Evaluate(Func<string, double[,]> symbolValues)
        {
            return new MultiValueCalculationStep(this.Value.ToString(CultureInfo.InvariantCulture), new double[,] { { this.Value } },
                new List<MultiValueCalculationStep>());
        }

        /// <inheritdoc/>
        public override void CollectSymbols(List<string> symbols) { }

        /// <inheritdoc/>
        public override MultiValueExpression Clone()
        {
            return new MultiValueExpressionDoubleConstant(this.Value);
        }
    }

    /// <summary>
    /// Raised when a multi-value calculation cannot be evaluated (operand sizes do not fit, a symbol has no value)
    /// </summary>
    public class MultiValueCalculationException : Exception
    {
        public MultiValueCalculationException(string message) : base(message) { }
    }
}
