namespace ParameterStructure.Calculations
{
    /// <summary>
    /// Operations with two operands of a multi-value (vector) calculation. The operands are matrices; a 1x1 matrix is a
    /// scalar. "Element-wise" operations broadcast a scalar, a row vector or a column vector to the size of the other
    /// operand.
    /// </summary>
    public enum MultiValueCalculationBinaryOperation
    {
        /// <summary>Element-wise sum</summary>
        Add,
        /// <summary>Element-wise difference</summary>
        Subtract,
        /// <summary>Element-wise product</summary>
        Multiply,
        /// <summary>Element-wise quotient</summary>
        Divide,
        /// <summary>Element-wise power</summary>
        Pow,
        /// <summary>Matrix product (columns of the left operand = rows of the right operand)</summary>
        MatrixMultiply,
        /// <summary>Row-wise scalar product of two matrices of equal size: one value per row</summary>
        MatrixDotMultiply,
        /// <summary>The right operand transforms the left one: right × left</summary>
        MatrixTransformByMatrix,
        /// <summary>Every row of the left operand is moved by the right operand (a row vector)</summary>
        MatrixTransformByVector,
        /// <summary>Points (rows of the left operand, x y z) transformed by a 4x4 matrix with row vectors: [p 1] × M</summary>
        TransformRH,
        /// <summary>Points (rows of the left operand, x y z) transformed by a 4x4 matrix with column vectors: M × [p 1]ᵀ</summary>
        TransformLH,
        /// <summary>Element-wise minimum</summary>
        MatrixComponentMin,
        /// <summary>Element-wise maximum</summary>
        MatrixComponentMax,
        /// <summary>Element-wise minimum of the absolute values</summary>
        MatrixComponentMinAbs,
        /// <summary>Element-wise maximum of the absolute values</summary>
        MatrixComponentMaxAbs,
        /// <summary>Element-wise the entry with the larger absolute value, with its sign</summary>
        MatrixComponentMaxAbsRetainSign,
        /// <summary>The row of the left operand with the (zero-based) index given by the right operand</summary>
        MatrixGetRow,
        /// <summary>The entry of the left operand at the (zero-based) row and column given by the right operand (row, column)</summary>
        MatrixGetAtIndex,
        /// <summary>The two operands side by side (the numbers of rows have to match)</summary>
        MatrixConcat,
        /// <summary>Sum of the element-wise products (one value)</summary>
        SumProduct,
        /// <summary>Outer ratio of two vectors: entry (i, j) = left[i] / right[j]</summary>
        CrossRatio,
        /// <summary>Outer difference of two vectors: entry (i, j) = left[i] - right[j]</summary>
        CrossDifference,
        /// <summary>Element-wise: the right entry where the left entry is not 0, otherwise 0</summary>
        Conditional,
        /// <summary>The rows of the right operand whose entry in the left operand (a column vector) is not 0</summary>
        Select,
        /// <summary>Every entry of the left operand is looked up in the first column of the right operand; the result is the
        /// value in the second column of the matching row (NaN when there is none)</summary>
        LookUp,
        /// <summary>Element-wise 1 where the entries are equal, otherwise 0</summary>
        EqualsCategory,
        /// <summary>Element-wise 1 where the entries differ, otherwise 0</summary>
        NotEqualsCategory,
        /// <summary>Element-wise 1 where the left entry occurs anywhere in the right operand, otherwise 0</summary>
        CategoryIsIn,
        /// <summary>Element-wise 1 where the left entry does not occur in the right operand, otherwise 0</summary>
        CategoryIsNotIn,
        /// <summary>The smallest entry of both operands (one value)</summary>
        Min,
        /// <summary>The largest entry of both operands (one value)</summary>
        Max,
    }

    /// <summary>
    /// Operations with one operand of a multi-value (vector) calculation
    /// </summary>
    public enum MultiValueCalculationUnaryOperation
    {
        /// <summary>Element-wise negative value</summary>
        Negative,
        /// <summary>Logical negation: 1 where the entry is 0, otherwise 0</summary>
        NegateValues,
        /// <summary>Rows and columns swapped</summary>
        MatrixTranspose,
        /// <summary>The order of the rows and of the columns reversed</summary>
        FlipAxes,
        /// <summary>Element-wise square root</summary>
        Sqrt,
        /// <summary>Element-wise absolute value</summary>
        Abs,
        /// <summary>Element-wise e^x</summary>
        Exp,
        /// <summary>Element-wise natural logarithm</summary>
        Log,
        /// <summary>Element-wise logarithm to base 10</summary>
        Log10,
        /// <summary>Element-wise sine (radians)</summary>
        Sin,
        /// <summary>Element-wise cosine (radians)</summary>
        Cos,
        /// <summary>Element-wise tangent (radians)</summary>
        Tan,
        /// <summary>Element-wise arc sine</summary>
        Asin,
        /// <summary>Element-wise arc cosine</summary>
        Acos,
        /// <summary>Element-wise arc tangent</summary>
        Atan,
        /// <summary>Element-wise rounding down</summary>
        Floor,
        /// <summary>Element-wise rounding up</summary>
        Ceiling,
        /// <summary>Element-wise rounding to the nearest integer</summary>
        Round,
    }
}
