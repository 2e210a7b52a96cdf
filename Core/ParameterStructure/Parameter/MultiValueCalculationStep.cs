using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ParameterStructure.Parameter
{
    /// <summary>
    /// One step of the evaluation of a multi-value calculation: the operation (or operand) of one node of the expression
    /// tree, its result and the steps of its operands.
    /// </summary>
    public class MultiValueCalculationStep
    {
        /// <summary>
        /// The operation, symbol or constant of the step
        /// </summary>
        public string Operation { get; }

        /// <summary>
        /// The result as matrix [row, column]
        /// </summary>
        public double[,] Matrix { get; }

        /// <summary>
        /// The result, one list per row
        /// </summary>
        public List<List<double>> Result { get; }

        /// <summary>
        /// The steps of the operands
        /// </summary>
        public IReadOnlyList<MultiValueCalculationStep> Children { get; }

        /// <summary>
        /// Creates a step
        /// </summary>
        /// <param name="operation">The operation, symbol or constant</param>
        /// <param name="matrix">The result</param>
        /// <param name="children">The steps of the operands</param>
        public MultiValueCalculationStep(string operation, double[,] matrix, List<MultiValueCalculationStep> children)
        {
            this.Operation = operation;
            this.Matrix = matrix ?? throw new ArgumentNullException(nameof(matrix));
            this.Children = (children ?? new List<MultiValueCalculationStep>()).AsReadOnly();

            this.Result = new List<List<double>>();
            for (int r = 0; r < matrix.GetLength(0); r++)
            {
                var row = new List<double>();
                for (int c = 0; c < matrix.GetLength(1); c++)
                    row.Add(matrix[r, c]);
                this.Result.Add(row);
            }
        }

        /// <summary>
        /// Number of steps of this step and all steps below it
        /// </summary>
        public int GetNrContainedSteps()
        {
            return 1 + this.Children.Sum(x => x.GetNrContainedSteps());
        }

        /// <summary>
        /// Adds this step and all steps below it to the list, every step before the steps it contains (the order of
        /// evaluation reversed: this step first, then the operands' steps from the last operand to the first).
        /// A null list is created.
        /// </summary>
        /// <param name="steps">The list to fill</param>
        public void Flatten(ref List<MultiValueCalculationStep> steps)
        {
            if (steps == null)
                steps = new List<MultiValueCalculationStep>();
            steps.Add(this);
            for (int i = this.Children.Count - 1; i >= 0; i--)
                this.Children[i].Flatten(ref steps);
        }

        /// <summary>
        /// The operation with the operands and the size of the result, e.g. "Add(a, b) [2x1]"
        /// </summary>
        public override string ToString()
        {
            var size = string.Format(CultureInfo.InvariantCulture, "[{0}x{1}]", this.Matrix.GetLength(0), this.Matrix.GetLength(1));
            if (this.Children.Count == 0)
                return this.Operation + " " + size;
            return string.Format(CultureInfo.InvariantCulture, "{0}({1}) {2}", this.Operation,
                string.Join(", ", this.Children.Select(x => x.Operation)), size);
        }
    }
}
