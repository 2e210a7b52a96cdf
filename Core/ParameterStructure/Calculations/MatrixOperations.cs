/*
 * Implements the arithmetic for the binary and unary operation enums on double[,] matrices,
 * indexed [row, column]. Each case builds and returns a new matrix and leaves the operands
 * unchanged. The two Apply methods dispatch by switch. Most entry-by-entry cases go through
 * ElementWise, which widens size-1 dimensions using BroadcastSize. Products, row dots, point
 * transforms and outer products have their own helpers. Size or index problems raise
 * MultiValueCalculationException through SizeError or ToIndex, and an unhandled enum value raises
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ParameterStructure.Calculations
{
    /// <summary>
    /// The matrix arithmetic of multi-value calculations. Matrices are indexed [row, column].
    /// </summary>
    public static class MatrixOperations
    {
        /// <summary>
        /// Applies a binary operation
        /// </summary>
        /// <exception cref="MultiValueCalculationException">The sizes of the operands do not fit the operation</exception>
        public static double[,] Apply(MultiValueCalculationBinaryOperation operation, double[,] a, double[,] b)
        {
            switch (operation)
            {
                case MultiValueCalculationBinaryOperation.Add: return ElementWise(a, b, (x, y) => x + y);
                case MultiValueCalculationBinaryOperation.Subtract: return ElementWise(a, b, (x, y) => x - y);
                case MultiValueCalculationBinaryOperation.Multiply: return ElementWise(a, b, (x, y) => x * y);
                case MultiValueCalculationBinaryOperation.Divide: return ElementWise(a, b, (x, y) => x / y);
                case MultiValueCalculationBinaryOperation.Pow: return ElementWise(a, b, Math.Pow);
                case MultiValueCalculationBinaryOperation.MatrixMultiply: return MatrixMultiply(a, b);
                case MultiValueCalculationBinaryOperation.MatrixDotMultiply: return RowDot(a, b);
                // The operands are swapped, so b is the left factor and the result is b × a. The
                // size check therefore requires Columns(b) == Rows(a), and the error message names
                // MatrixMultiply with the operands in swapped order.
                case MultiValueCalculationBinaryOperation.MatrixTransformByMatrix: return MatrixMultiply(b, a);
                case MultiValueCalculationBinaryOperation.MatrixTransformByVector:
                    // This narrows ElementWise's broadcasting: b must be exactly one row as wide
                    // as a, so a 3x2 matrix plus a 1x2 vector adds the vector to each row, while a
                    // scalar or a column vector is rejected.
                    if (Rows(b) != 1 || Columns(b) != Columns(a))
                        throw SizeError(operation, a, b);
                    return ElementWise(a, b, (x, y) => x + y);
                case MultiValueCalculationBinaryOperation.TransformRH: return TransformPoints(a, b, true);
                case MultiValueCalculationBinaryOperation.TransformLH: return TransformPoints(a, b, false);
                case MultiValueCalculationBinaryOperation.MatrixComponentMin: return ElementWise(a, b, Math.Min);
                case MultiValueCalculationBinaryOperation.MatrixComponentMax: return ElementWise(a, b, Math.Max);
                case MultiValueCalculationBinaryOperation.MatrixComponentMinAbs: return ElementWise(a, b, (x, y) => Math.Min(Math.Abs(x), Math.Abs(y)));
                case MultiValueCalculationBinaryOperation.MatrixComponentMaxAbs: return ElementWise(a, b, (x, y) => Math.Max(Math.Abs(x), Math.Abs(y)));
                case MultiValueCalculationBinaryOperation.MatrixComponentMaxAbsRetainSign:
                    // On a tie of absolute values the left entry wins, so (-2, 2) gives -2 and (2,
                    // -2) gives 2.
                    return ElementWise(a, b, (x, y) => Math.Abs(x) >= Math.Abs(y) ? x : y);
                case MultiValueCalculationBinaryOperation.MatrixGetRow:
                    {
                        // The guard is needed before b[0, 0] is read. Only that first entry of b
                        // is used as the row index.
                        if (b.Length == 0)
                            throw SizeError(operation, a, b);
                        // ToIndex rejects NaN, fractions and values outside 0..Rows(a)-1. If a has
                        // no rows, every index throws.
                        int row = ToIndex(b[0, 0], Rows(a), operation);
                        var result = new double[1, Columns(a)];
                        for (int c = 0; c < Columns(a); c++)
                            result[0, c] = a[row, c];
                        return result;
                    }
                case MultiValueCalculationBinaryOperation.MatrixGetAtIndex:
                    {
                        if (b.Length == 0 || a.Length == 0)
                            throw SizeError(operation, a, b);
                        int row, column;
                        // With two or more entries, the first two in row-major order are the row
                        // and the column, and any further entries are ignored. For example, [1 2]
                        // picks a[1, 2].
                        if (b.Length >= 2)
                        {
                            var index = Flatten(b);
                            row = ToIndex(index[0], Rows(a), operation);
                            column = ToIndex(index[1], Columns(a), operation);
                        }
                        else
                        {
                            // A single entry is a row-major linear index. In a 3x4 matrix, index 6
                            // gives row 6 / 4 = 1 and column 6 % 4 = 2. The a.Length check above
                            // ensures Columns(a) is not zero here.
                            int linear = ToIndex(b[0, 0], a.Length, operation);
                            row = linear / Columns(a);
                            column = linear % Columns(a);
                        }
                        return new double[,] { { a[row, column] } };
                    }
                case MultiValueCalculationBinaryOperation.MatrixConcat:
                    {
                        // Only the row counts must agree. A 2x1 and a 2x3 matrix give a 2x4 matrix
                        // with b's columns to the right of a's.
                        if (Rows(a) != Rows(b))
                            throw SizeError(operation, a, b);
                        var result = new double[Rows(a), Columns(a) + Columns(b)];
                        for (int r = 0; r < Rows(a); r++)
                        {
                            for (int c = 0; c < Columns(a); c++)
                                result[r, c] = a[r, c];
                            for (int c = 0; c < Columns(b); c++)
                                result[r, Columns(a) + c] = b[r, c];
                        }
                        return result;
                    }
                case MultiValueCalculationBinaryOperation.SumProduct:
                    {
                        // Broadcasting applies here too, so a 1x1 b of 3 yields 3 times the sum of
                        // a. An empty product sums to 0.
                        var products = ElementWise(a, b, (x, y) => x * y);
                        return new double[,] { { Flatten(products).Sum() } };
                    }
                // Both operands are flattened row by row whatever their shapes. A 2x2 and a 1x3
                // matrix give a 4x3 result with entry (i, j) = x[i] / y[j].
                case MultiValueCalculationBinaryOperation.CrossRatio: return Outer(a, b, (x, y) => x / y);
                case MultiValueCalculationBinaryOperation.CrossDifference: return Outer(a, b, (x, y) => x - y);
                // Any nonzero left entry passes the right entry through, including NaN, because
                // NaN != 0.0 is true.
                case MultiValueCalculationBinaryOperation.Conditional: return ElementWise(a, b, (x, y) => x != 0.0 ? y : 0.0);
                case MultiValueCalculationBinaryOperation.Select:
                    {
                        // a must be a single column with one flag per row of b.
                        if (Columns(a) != 1 || Rows(a) != Rows(b))
                            throw SizeError(operation, a, b);
                        // Selected rows keep their original order. If no flag is nonzero, the
                        // result has zero rows and Columns(b) columns.
                        var rows = Enumerable.Range(0, Rows(b)).Where(r => a[r, 0] != 0.0).ToList();
                        var result = new double[rows.Count, Columns(b)];
                        for (int i = 0; i < rows.Count; i++)
                            for (int c = 0; c < Columns(b); c++)
                                result[i, c] = b[rows[i], c];
                        return result;
                    }
                case MultiValueCalculationBinaryOperation.LookUp:
                    {
                        // At least a key column and a value column are required. Further columns
                        // of b are ignored.
                        if (Columns(b) < 2)
                            throw SizeError(operation, a, b);
                        return Map(a, x =>
                        {
                            // Rows are scanned from the top, so the first matching key wins for
                            // duplicate keys. The comparison uses ==, so a NaN entry never matches
                            // and yields NaN.
                            for (int r = 0; r < Rows(b); r++)
                                if (b[r, 0] == x)
                                    return b[r, 1];
                            return double.NaN;
                        });
                    }
                case MultiValueCalculationBinaryOperation.EqualsCategory: return ElementWise(a, b, (x, y) => x == y ? 1.0 : 0.0);
                case MultiValueCalculationBinaryOperation.NotEqualsCategory: return ElementWise(a, b, (x, y) => x != y ? 1.0 : 0.0);
                case MultiValueCalculationBinaryOperation.CategoryIsIn:
                    {
                        // HashSet<double> compares with double.Equals, which treats NaN as equal
                        // to NaN, so a NaN in a counts as contained when b holds a NaN, unlike
                        // EqualsCategory with ==.
                        var set = new HashSet<double>(Flatten(b));
                        return Map(a, x => set.Contains(x) ? 1.0 : 0.0);
                    }
                case MultiValueCalculationBinaryOperation.CategoryIsNotIn:
                    {
                        var set = new HashSet<double>(Flatten(b));
                        return Map(a, x => set.Contains(x) ? 0.0 : 1.0);
                    }
                case MultiValueCalculationBinaryOperation.Min:
                case MultiValueCalculationBinaryOperation.Max:
                    {
                        // The shapes of a and b do not matter; all entries are pooled. It throws
                        // only when both operands are empty.
                        var all = Flatten(a).Concat(Flatten(b)).ToList();
                        if (all.Count == 0)
                            throw SizeError(operation, a, b);
                        return new double[,] { { operation == MultiValueCalculationBinaryOperation.Min ? all.Min() : all.Max() } };
                    }
                default:
                    throw new NotSupportedException(operation.ToString());
            }
        }

        /// <summary>
        /// Applies a unary operation
        /// </summary>
        public static double[,] Apply(MultiValueCalculationUnaryOperation operation, double[,] a)
        {
            switch (operation)
            {
                case MultiValueCalculationUnaryOperation.Negative: return Map(a, x => -x);
                // Only an exact 0 becomes 1. Every other value, including NaN, becomes 0.
                case MultiValueCalculationUnaryOperation.NegateValues: return Map(a, x => x == 0.0 ? 1.0 : 0.0);
                case MultiValueCalculationUnaryOperation.MatrixTranspose:
                    {
                        var result = new double[Columns(a), Rows(a)];
                        for (int r = 0; r < Rows(a); r++)
                            for (int c = 0; c < Columns(a); c++)
                                result[c, r] = a[r, c];
                        return result;
                    }
                // Both axes are reversed at once (a 180° rotation), not a transpose. In a 2x3
                // matrix, entry (0, 0) moves to (1, 2).
                case MultiValueCalculationUnaryOperation.FlipAxes:
                    {
                        var result = new double[Rows(a), Columns(a)];
                        for (int r = 0; r < Rows(a); r++)
                            for (int c = 0; c < Columns(a); c++)
                                result[Rows(a) - 1 - r, Columns(a) - 1 - c] = a[r, c];
                        return result;
                    }
                // Math.Sqrt, Log, Asin and Acos return NaN for inputs outside their domains
                // instead of throwing, so such entries appear as NaN in the result.
                case MultiValueCalculationUnaryOperation.Sqrt: return Map(a, Math.Sqrt);
                case MultiValueCalculationUnaryOperation.Abs: return Map(a, Math.Abs);
                case MultiValueCalculationUnaryOperation.Exp: return Map(a, Math.Exp);
                case MultiValueCalculationUnaryOperation.Log: return Map(a, Math.Log);
                case MultiValueCalculationUnaryOperation.Log10: return Map(a, Math.Log10);
                case MultiValueCalculationUnaryOperation.Sin: return Map(a, Math.Sin);
                case MultiValueCalculationUnaryOperation.Cos: return Map(a, Math.Cos);
                case MultiValueCalculationUnaryOperation.Tan: return Map(a, Math.Tan);
                case MultiValueCalculationUnaryOperation.Asin: return Map(a, Math.Asin);
                case MultiValueCalculationUnaryOperation.Acos: return Map(a, Math.Acos);
                case MultiValueCalculationUnaryOperation.Atan: return Map(a, Math.Atan);
                case MultiValueCalculationUnaryOperation.Floor: return Map(a, Math.Floor);
                case MultiValueCalculationUnaryOperation.Ceiling: return Map(a, Math.Ceiling);
                // AwayFromZero makes 2.5 become 3 and -2.5 become -3, where the default midpoint
                // rounding would give 2 and -2.
                case MultiValueCalculationUnaryOperation.Round: return Map(a, x => Math.Round(x, MidpointRounding.AwayFromZero));
                default:
                    throw new NotSupportedException(operation.ToString());
            }
        }

        /// <summary>
        /// Number of rows
        /// </summary>
        public static int Rows(double[,] m) { return m.GetLength(0); }

        /// <summary>
        /// Number of columns
        /// </summary>
        public static int Columns(double[,] m) { return m.GetLength(1); }

        /// <summary>
        /// The entries row by row
        /// </summary>
        public static List<double> Flatten(double[,] m)
        {
            // The order is row-major. MatrixGetAtIndex's linear index and Outer's row and column
            // positions depend on it.
            var result = new List<double>(m.Length);
            for (int r = 0; r < Rows(m); r++)
                for (int c = 0; c < Columns(m); c++)
                    result.Add(m[r, c]);
            return result;
        }

        private static double[,] Map(double[,] a, Func<double, double> f)
        {
            var result = new double[Rows(a), Columns(a)];
            for (int r = 0; r < Rows(a); r++)
                for (int c = 0; c < Columns(a); c++)
                    result[r, c] = f(a[r, c]);
            return result;
        }

        /// <summary>
        /// Element-wise combination. A dimension of size 1 is repeated to the size of the other operand.
        /// </summary>
        private static double[,] ElementWise(double[,] a, double[,] b, Func<double, double, double> f)
        {
            // Each dimension is sized independently. A 3x1 and a 1x4 operand give 3x4 with
            // result[r, c] = f(a[r, 0], b[0, c]).
            int rows = BroadcastSize(Rows(a), Rows(b));
            int columns = BroadcastSize(Columns(a), Columns(b));
            // A -1 from BroadcastSize marks dimensions that are neither equal nor 1, for example 2
            // rows against 3.
            if (rows < 0 || columns < 0)
                throw new MultiValueCalculationException(string.Format(CultureInfo.InvariantCulture,
                    "A {0}x{1} matrix and a {2}x{3} matrix cannot be combined element by element", Rows(a), Columns(a), Rows(b), Columns(b)));

            var result = new double[rows, columns];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                    result[r, c] = f(a[Rows(a) == 1 ? 0 : r, Columns(a) == 1 ? 0 : c], b[Rows(b) == 1 ? 0 : r, Columns(b) == 1 ? 0 : c]);
            return result;
        }

        /// <summary>
        /// It returns the common size, the other size when one is 1, or -1 otherwise. A size of 1
        /// against 0 yields 0, so the result is empty.
        /// </summary>
        private static int BroadcastSize(int a, int b)
        {
            if (a == b) return a;
            if (a == 1) return b;
            if (b == 1) return a;
            return -1;
        }

        private static double[,] MatrixMultiply(double[,] a, double[,] b)
        {
            // Inner dimensions must match: a 2x3 times a 3x2 gives a 2x2 matrix. An inner size of
            // 0 yields a matrix of zeros.
            if (Columns(a) != Rows(b))
                throw SizeError(MultiValueCalculationBinaryOperation.MatrixMultiply, a, b);
            var result = new double[Rows(a), Columns(b)];
            for (int r = 0; r < Rows(a); r++)
                for (int c = 0; c < Columns(b); c++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < Columns(a); k++)
                        sum += a[r, k] * b[k, c];
                    result[r, c] = sum;
                }
            return result;
        }

        /// <summary>
        /// There is no broadcasting. Both matrices must have identical size, and the result is a
        /// column with one scalar product per row.
        /// </summary>
        private static double[,] RowDot(double[,] a, double[,] b)
        {
            if (Rows(a) != Rows(b) || Columns(a) != Columns(b))
                throw SizeError(MultiValueCalculationBinaryOperation.MatrixDotMultiply, a, b);
            var result = new double[Rows(a), 1];
            for (int r = 0; r < Rows(a); r++)
            {
                double sum = 0.0;
                for (int c = 0; c < Columns(a); c++)
                    sum += a[r, c] * b[r, c];
                result[r, 0] = sum;
            }
            return result;
        }

        private static double[,] TransformPoints(double[,] points, double[,] m, bool rowVectors)
        {
            // Each row of points must be exactly x, y, z, and m must be 4x4. Any number of points,
            // including none, is accepted.
            if (Columns(points) != 3 || Rows(m) != 4 || Columns(m) != 4)
                throw SizeError(rowVectors ? MultiValueCalculationBinaryOperation.TransformRH : MultiValueCalculationBinaryOperation.TransformLH, points, m);
            var result = new double[Rows(points), 3];
            for (int r = 0; r < Rows(points); r++)
            {
                // A homogeneous coordinate of 1 is appended, so the fourth row or column of m acts
                // as the translation.
                var p = new double[] { points[r, 0], points[r, 1], points[r, 2], 1.0 };
                var q = new double[4];
                for (int i = 0; i < 4; i++)
                    for (int k = 0; k < 4; k++)
                        q[i] += rowVectors ? p[k] * m[k, i] : m[i, k] * p[k];
                // The division by w handles projective matrices: q = (2, 4, 6, 2) gives (1, 2, 3).
                // A w of 0 is replaced by 1 to avoid dividing by zero.
                double w = q[3] == 0.0 ? 1.0 : q[3];
                for (int i = 0; i < 3; i++)
                    result[r, i] = q[i] / w;
            }
            return result;
        }

        private static double[,] Outer(double[,] a, double[,] b, Func<double, double, double> f)
        {
            var x = Flatten(a);
            var y = Flatten(b);
            var result = new double[x.Count, y.Count];
            for (int i = 0; i < x.Count; i++)
                for (int j = 0; j < y.Count; j++)
                    result[i, j] = f(x[i], y[j]);
            return result;
        }

        private static int ToIndex(double value, int count, MultiValueCalculationBinaryOperation operation)
        {
            // The value must be a whole number in 0..count-1. With count 3, 2.0 passes, while 2.5,
            // 3, -1, NaN and both infinities throw.
            if (double.IsNaN(value) || value < 0 || value >= count || value != Math.Floor(value))
                throw new MultiValueCalculationException(string.Format(CultureInfo.InvariantCulture,
                    "{0}: the index {1} lies outside of 0 to {2}", operation, value, count - 1));
            return (int)value;
        }

        /// <summary>
        /// It returns the exception rather than throwing it, so callers write throw SizeError(...).
        /// The message gives both operand sizes in the order passed.
        /// </summary>
        private static MultiValueCalculationException SizeError(MultiValueCalculationBinaryOperation operation, double[,] a, double[,] b)
        {
            return new MultiValueCalculationException(string.Format(CultureInfo.InvariantCulture,
                "{0} cannot be applied to a {1}x{2} matrix and a {3}x{4} matrix", operation, Rows(a), Columns(a), Rows(b), Columns(b)));
        }
    }
}
