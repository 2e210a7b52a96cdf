using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ParameterStructure.Values
{
    /// <summary>
    /// A value field with three numeric axes (X, Y and Z) and one value for each combination of axis values.
    /// Lookups at positions between the axis values interpolate linearly along each axis (when <see cref="CanInterpolate"/>
    /// is set) or take the value of the nearest axis entry. Positions outside of an axis are clamped to its first or last value.
    /// </summary>
    public class MultiValueTable : MultiValue
    {
        private List<double> xAxis, yAxis, zAxis;
        private double[] values;
        private bool canInterpolate;

        /// <inheritdoc />
        public override MultiValueType MVType => MultiValueType.TABLE;

        /// <summary>
        /// The values of the X axis, strictly ascending
        /// </summary>
        public IReadOnlyList<double> XAxis => this.xAxis;
        /// <summary>
        /// The values of the Y axis, strictly ascending
        /// </summary>
        public IReadOnlyList<double> YAxis => this.yAxis;
        /// <summary>
        /// The values of the Z axis, strictly ascending
        /// </summary>
        public IReadOnlyList<double> ZAxis => this.zAxis;

        /// <summary>
        /// True when lookups between axis values interpolate linearly, false when they take the nearest axis value
        /// </summary>
        public bool CanInterpolate
        {
            get { return this.canInterpolate; }
            set
            {
                if (this.SetProperty(ref this.canInterpolate, value))
                    this.NotifyValueChanged();
            }
        }

        /// <summary>
        /// Creates a new table
        /// </summary>
        /// <param name="xAxis">The X axis values, strictly ascending</param>
        /// <param name="unitX">The unit of the X axis</param>
        /// <param name="yAxis">The Y axis values, strictly ascending</param>
        /// <param name="unitY">The unit of the Y axis</param>
        /// <param name="zAxis">The Z axis values, strictly ascending</param>
        /// <param name="unitZ">The unit of the Z axis</param>
        /// <param name="values">The values, X running fastest, then Y, then Z: the value of (x, y, z) is at index
        /// x + y * |X| + z * |X| * |Y|</param>
        /// <param name="canInterpolate">True when lookups interpolate between axis values</param>
        /// <param name="name">The name of the table</param>
        public MultiValueTable(IEnumerable<double> xAxis, string unitX, IEnumerable<double> yAxis, string unitY,
            IEnumerable<double> zAxis, string unitZ, IEnumerable<double> values, bool canInterpolate, string name)
            : base(name, unitX, unitY, unitZ)
        {
            this.SetData(xAxis, yAxis, zAxis, values);
            this.canInterpolate = canInterpolate;
        }

        /// <summary>
        /// Returns the number of entries along an axis
        /// </summary>
        /// <param name="dimension">0 for X, 1 for Y, 2 for Z</param>
        public int Count(int dimension)
        {
            switch (dimension)
            {
                case 0: return this.xAxis.Count;
                case 1: return this.yAxis.Count;
                case 2: return this.zAxis.Count;
                default: throw new ArgumentOutOfRangeException(nameof(dimension));
            }
        }

        /// <summary>
        /// The value stored for the given axis indices
        /// </summary>
        /// <param name="x">Index on the X axis</param>
        /// <param name="y">Index on the Y axis</param>
        /// <param name="z">Index on the Z axis</param>
        public double this[int x, int y, int z]
        {
            get { return this.values[this.Index(x, y, z)]; }
            set
            {
                var idx = this.Index(x, y, z);
                if (this.values[idx] != value && !(double.IsNaN(value) && double.IsNaN(this.values[idx])))
                {
                    this.values[idx] = value;
                    this.NotifyValueChanged();
                }
            }
        }

        /// <summary>
        /// Reads the value at a position given in axis coordinates
        /// </summary>
        /// <param name="x">Position on the X axis</param>
        /// <param name="y">Position on the Y axis</param>
        /// <param name="z">Position on the Z axis</param>
        /// <returns>The interpolated (or nearest) value; NaN for a NaN position</returns>
        public double GetValue(double x, double y, double z)
        {
            if (double.IsNaN(x) || double.IsNaN(y) || double.IsNaN(z))
                return double.NaN;

            (int x0, int x1, double tx) = Locate(this.xAxis, x, this.canInterpolate);
            (int y0, int y1, double ty) = Locate(this.yAxis, y, this.canInterpolate);
            (int z0, int z1, double tz) = Locate(this.zAxis, z, this.canInterpolate);

            // Trilinear: interpolate along X on the four edges, then along Y, then along Z. A weight of 0 or 1 makes the
            // step take one of the two corner values, so exact axis positions return the stored value.
            double c00 = Lerp(this[x0, y0, z0], this[x1, y0, z0], tx);
            double c10 = Lerp(this[x0, y1, z0], this[x1, y1, z0], tx);
            double c01 = Lerp(this[x0, y0, z1], this[x1, y0, z1], tx);
            double c11 = Lerp(this[x0, y1, z1], this[x1, y1, z1], tx);

            double c0 = Lerp(c00, c10, ty);
            double c1 = Lerp(c01, c11, ty);

            return Lerp(c0, c1, tz);
        }

        /// <inheritdoc />
        public override MultiValuePointer CreateNewPointer()
        {
            return new MultiValueTablePointer(this, this.xAxis[0], this.yAxis[0], this.zAxis[0]);
        }

        /// <inheritdoc />
        public override MultiValuePointer CreateNewPointer(MultiValuePointer source)
        {
            if (source is MultiValueTablePointer tp)
                return new MultiValueTablePointer(this, tp.AxisValueX, tp.AxisValueY, tp.AxisValueZ);
            return this.CreateNewPointer();
        }

        /// <inheritdoc />
        public override MultiValue Clone()
        {
            return new MultiValueTable(this.xAxis, this.MVUnitX, this.yAxis, this.MVUnitY, this.zAxis, this.MVUnitZ,
                this.values, this.canInterpolate, this.Name);
        }

        private int Index(int x, int y, int z)
        {
            if (x < 0 || x >= this.xAxis.Count) throw new ArgumentOutOfRangeException(nameof(x));
            if (y < 0 || y >= this.yAxis.Count) throw new ArgumentOutOfRangeException(nameof(y));
            if (z < 0 || z >= this.zAxis.Count) throw new ArgumentOutOfRangeException(nameof(z));
            return x + y * this.xAxis.Count + z * this.xAxis.Count * this.yAxis.Count;
        }

        private void SetData(IEnumerable<double> xAxis, IEnumerable<double> yAxis, IEnumerable<double> zAxis, IEnumerable<double> values)
        {
            if (xAxis == null) throw new ArgumentNullException(nameof(xAxis));
            if (yAxis == null) throw new ArgumentNullException(nameof(yAxis));
            if (zAxis == null) throw new ArgumentNullException(nameof(zAxis));
            if (values == null) throw new ArgumentNullException(nameof(values));

            var xs = CheckAxis(xAxis, nameof(xAxis));
            var ys = CheckAxis(yAxis, nameof(yAxis));
            var zs = CheckAxis(zAxis, nameof(zAxis));
            var vs = values.ToArray();
            if (vs.Length != xs.Count * ys.Count * zs.Count)
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "{0} values given, the axes need {1} x {2} x {3} = {4}", vs.Length, xs.Count, ys.Count, zs.Count,
                    xs.Count * ys.Count * zs.Count), nameof(values));

            this.xAxis = xs;
            this.yAxis = ys;
            this.zAxis = zs;
            this.values = vs;
        }

        private static List<double> CheckAxis(IEnumerable<double> axis, string name)
        {
            var list = axis.ToList();
            if (list.Count == 0)
                throw new ArgumentException("An axis needs at least one value", name);
            for (int i = 0; i < list.Count; i++)
            {
                if (double.IsNaN(list[i]) || double.IsInfinity(list[i]))
                    throw new ArgumentException("Axis values have to be finite numbers", name);
                if (i > 0 && list[i] <= list[i - 1])
                    throw new ArgumentException("Axis values have to be strictly ascending", name);
            }
            return list;
        }

        /// <summary>
        /// Finds the two axis entries around a position and the weight of the upper one.
        /// Without interpolation both indices are the entry nearest to the position.
        /// </summary>
        private static (int, int, double) Locate(List<double> axis, double value, bool interpolate)
        {
            if (value <= axis[0])
                return (0, 0, 0.0);
            int last = axis.Count - 1;
            if (value >= axis[last])
                return (last, last, 0.0);

            // Binary search for the last entry <= value
            int lo = 0, hi = last;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (axis[mid] <= value) lo = mid;
                else hi = mid;
            }

            double t = (value - axis[lo]) / (axis[hi] - axis[lo]);
            if (interpolate)
                return (lo, hi, t);

            int nearest = t < 0.5 ? lo : hi;
            return (nearest, nearest, 0.0);
        }

        private static double Lerp(double a, double b, double t)
        {
            if (t == 0.0) return a;
            if (t == 1.0) return b;
            return a + (b - a) * t;
        }

        /// <summary>
        /// Points to a position (in axis coordinates) of a <see cref="MultiValueTable"/>
        /// </summary>
        public class MultiValueTablePointer : MultiValuePointer
        {
            private static readonly string[] axes = new string[] { "X", "Y", "Z" };

            /// <summary>
            /// The table this pointer points into
            /// </summary>
            public MultiValueTable Table { get; }

            /// <summary>
            /// The position on the X axis
            /// </summary>
            public double AxisValueX { get; }
            /// <summary>
            /// The position on the Y axis
            /// </summary>
            public double AxisValueY { get; }
            /// <summary>
            /// The position on the Z axis
            /// </summary>
            public double AxisValueZ { get; }

            /// <inheritdoc />
            public override IReadOnlyList<string> OffsetAxes => axes;

            /// <summary>
            /// Creates a new pointer. The position may lie between or outside of the axis values.
            /// </summary>
            /// <param name="axisValueX">The position on the X axis</param>
            /// <param name="axisValueY">The position on the Y axis</param>
            /// <param name="axisValueZ">The position on the Z axis</param>
            public MultiValueTablePointer(MultiValueTable table, double axisValueX, double axisValueY, double axisValueZ)
                : base(table)
            {
                this.Table = table;
                this.AxisValueX = axisValueX;
                this.AxisValueY = axisValueY;
                this.AxisValueZ = axisValueZ;
            }

            /// <inheritdoc />
            public override double GetValue(double[] offsets)
            {
                if (offsets == null || offsets.Length != 3)
                    throw new ArgumentException("Three offsets are needed", nameof(offsets));
                return this.Table.GetValue(this.AxisValueX + offsets[0], this.AxisValueY + offsets[1], this.AxisValueZ + offsets[2]);
            }

            /// <inheritdoc />
            public override bool IsSamePointer(MultiValuePointer other)
            {
                return other is MultiValueTablePointer tp && tp.Table == this.Table &&
                    tp.AxisValueX == this.AxisValueX && tp.AxisValueY == this.AxisValueY && tp.AxisValueZ == this.AxisValueZ;
            }

            /// <inheritdoc />
            protected override string GetOffsetUnit(int axisIndex)
            {
                switch (axisIndex)
                {
                    case 0: return this.Table.MVUnitX;
                    case 1: return this.Table.MVUnitY;
                    default: return this.Table.MVUnitZ;
                }
            }
        }
    }
}
