using SIMULTAN.Util;
using System;

namespace ParameterStructure.Calculations
{
    /// <summary>
    /// Settings of one input of a multi-value calculation: which block of the value field of the parameter is used, and
    /// whether the values are randomized in every iteration.
    /// </summary>
    public class CalculationParameterMetaData : PropertyChangedBase
    {
        /// <summary>
        /// How <see cref="RandomizeDeviation"/> is applied
        /// </summary>
        public enum DeviationModeType
        {
            /// <summary>
            /// The deviation is relative to the value: v * (mean + deviation * z)
            /// </summary>
            Relative,
            /// <summary>
            /// The deviation is absolute: v * mean + deviation * z
            /// </summary>
            Absolute,
        }

        private RowColumnRange range = new RowColumnRange(0, 0, 0, 0);
        /// <summary>
        /// The block of the value field that is used. A row or column count of 0 or less means "up to the end of the table".
        /// </summary>
        public RowColumnRange Range
        {
            get { return this.range; }
            set
            {
                if (!this.range.Equals(value))
                {
                    this.range = value;
                    this.NotifyPropertyChanged();
                }
            }
        }

        private bool isRandomized;
        /// <summary>
        /// When set, every value is randomized in every iteration
        /// </summary>
        public bool IsRandomized
        {
            get { return this.isRandomized; }
            set { this.SetProperty(ref this.isRandomized, value); }
        }

        private double randomizeRelativeMean = 1.0;
        /// <summary>
        /// The mean of the random factor
        /// </summary>
        public double RandomizeRelativeMean
        {
            get { return this.randomizeRelativeMean; }
            set { this.SetProperty(ref this.randomizeRelativeMean, value); }
        }

        private double randomizeDeviation = 0.1;
        /// <summary>
        /// The standard deviation of the randomization
        /// </summary>
        public double RandomizeDeviation
        {
            get { return this.randomizeDeviation; }
            set { this.SetProperty(ref this.randomizeDeviation, value); }
        }

        private DeviationModeType randomizeDeviationMode = DeviationModeType.Relative;
        /// <summary>
        /// Whether the deviation is relative to the value or absolute
        /// </summary>
        public DeviationModeType RandomizeDeviationMode
        {
            get { return this.randomizeDeviationMode; }
            set { this.SetProperty(ref this.randomizeDeviationMode, value); }
        }

        private bool randomizeIsClamping;
        /// <summary>
        /// When set, the random deviation is limited to <see cref="RandomizeClampDeviation"/> standard deviations
        /// </summary>
        public bool RandomizeIsClamping
        {
            get { return this.randomizeIsClamping; }
            set { this.SetProperty(ref this.randomizeIsClamping, value); }
        }

        private double randomizeClampDeviation = 2.0;
        /// <summary>
        /// The limit of the random deviation in standard deviations
        /// </summary>
        public double RandomizeClampDeviation
        {
            get { return this.randomizeClampDeviation; }
            set { this.SetProperty(ref this.randomizeClampDeviation, value); }
        }

        /// <summary>
        /// Creates default settings: the whole value field, no randomization
        /// </summary>
        public CalculationParameterMetaData() { }

        /// <summary>
        /// Copies settings
        /// </summary>
        public CalculationParameterMetaData(CalculationParameterMetaData original)
        {
            if (original == null)
                throw new ArgumentNullException(nameof(original));
            this.range = original.range;
            this.isRandomized = original.isRandomized;
            this.randomizeRelativeMean = original.randomizeRelativeMean;
            this.randomizeDeviation = original.randomizeDeviation;
            this.randomizeDeviationMode = original.randomizeDeviationMode;
            this.randomizeIsClamping = original.randomizeIsClamping;
            this.randomizeClampDeviation = original.randomizeClampDeviation;
        }

        /// <summary>
        /// Returns the block of a table of the given size that <see cref="Range"/> selects, cut to the table
        /// </summary>
        /// <param name="rows">Rows of the table</param>
        /// <param name="columns">Columns of the table</param>
        public RowColumnRange Clip(int rows, int columns)
        {
            int rowStart = Math.Max(0, Math.Min(this.range.RowStart, rows));
            int columnStart = Math.Max(0, Math.Min(this.range.ColumnStart, columns));
            int rowCount = this.range.RowCount <= 0 ? rows - rowStart : Math.Min(this.range.RowCount, rows - rowStart);
            int columnCount = this.range.ColumnCount <= 0 ? columns - columnStart : Math.Min(this.range.ColumnCount, columns - columnStart);
            return new RowColumnRange(rowStart, columnStart, rowCount, columnCount);
        }

        /// <summary>
        /// Randomizes a value according to the settings
        /// </summary>
        /// <param name="random">The random source</param>
        /// <returns>The randomized value, or the value itself when <see cref="IsRandomized"/> is not set</returns>
        public double Randomize(double value, Random random)
        {
            if (!this.IsRandomized)
                return value;

            // Standard normal distribution (Box-Muller)
            double u1 = 1.0 - random.NextDouble();
            double u2 = random.NextDouble();
            double z = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
            if (this.RandomizeIsClamping)
                z = Math.Max(-this.RandomizeClampDeviation, Math.Min(this.RandomizeClampDeviation, z));

            if (this.RandomizeDeviationMode == DeviationModeType.Relative)
                return value * (this.RandomizeRelativeMean + this.RandomizeDeviation * z);
            return value * this.RandomizeRelativeMean + this.RandomizeDeviation * z;
        }
    }
}
