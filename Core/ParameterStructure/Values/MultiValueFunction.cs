using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace ParameterStructure.Values
{
    /// <summary>
    /// A value field made of function graphs. The field spans a rectangle (<see cref="MinX"/> to <see cref="MaxX"/>,
    /// <see cref="MinY"/> to <see cref="MaxY"/>) and has one or more Z layers (<see cref="ZAxis"/>); each graph belongs to
    /// one layer. Values are read along a graph by linear interpolation between its points.
    /// </summary>
    public class MultiValueFunction : MultiValue
    {
        private double minX, maxX, minY, maxY;

        /// <inheritdoc />
        public override MultiValueType MVType => MultiValueType.FUNCTION;

        /// <summary>
        /// Left border of the field
        /// </summary>
        public double MinX => this.minX;
        /// <summary>
        /// Right border of the field
        /// </summary>
        public double MaxX => this.maxX;
        /// <summary>
        /// Lower border of the field
        /// </summary>
        public double MinY => this.minY;
        /// <summary>
        /// Upper border of the field
        /// </summary>
        public double MaxY => this.maxY;

        /// <summary>
        /// The Z values of the layers
        /// </summary>
        public ObservableCollection<double> ZAxis { get; }

        /// <summary>
        /// The graphs of the field
        /// </summary>
        public ObservableCollection<MultiValueFunctionGraph> Graphs { get; }

        /// <summary>
        /// Creates a new function field
        /// </summary>
        /// <param name="unitX">The unit of the X axis</param>
        /// <param name="unitY">The unit of the Y axis (the function values)</param>
        /// <param name="unitZ">The unit of the Z axis</param>
        /// <param name="minX">Left border</param>
        /// <param name="minY">Lower border</param>
        /// <param name="maxX">Right border</param>
        /// <param name="maxY">Upper border</param>
        /// <param name="zAxis">The Z values of the layers, at least one</param>
        public MultiValueFunction(string name, string unitX, string unitY, string unitZ, double minX, double minY, double maxX, double maxY,
            IEnumerable<double> zAxis, IEnumerable<MultiValueFunctionGraph> graphs)
            : base(name, unitX, unitY, unitZ)
        {
            if (zAxis == null) throw new ArgumentNullException(nameof(zAxis));
            if (graphs == null) throw new ArgumentNullException(nameof(graphs));

            this.SetBounds(minX, minY, maxX, maxY);

            this.ZAxis = new ObservableCollection<double>(zAxis);
            if (this.ZAxis.Count == 0)
                throw new ArgumentException("A function field needs at least one Z value", nameof(zAxis));

            var graphList = graphs.ToList();
            foreach (var g in graphList)
                this.CheckGraph(g);
            this.Graphs = new ObservableCollection<MultiValueFunctionGraph>(graphList);

            foreach (var g in this.Graphs)
                this.AttachGraph(g);
            this.Graphs.CollectionChanged += this.Graphs_CollectionChanged;
            this.ZAxis.CollectionChanged += (s, e) => this.NotifyValueChanged();
        }

        /// <summary>
        /// Returns the graph with the given name
        /// </summary>
        /// <param name="graphName">The name of the graph</param>
        /// <returns>The first graph with that name, or null</returns>
        public MultiValueFunctionGraph GetGraph(string graphName)
        {
            return this.Graphs.FirstOrDefault(x => x.Name == graphName);
        }

        /// <summary>
        /// Reads the value of a graph at the given X
        /// </summary>
        /// <param name="graphName">The name of the graph</param>
        /// <param name="x">The X coordinate</param>
        /// <returns>The interpolated value; NaN when there is no such graph or x lies outside of it</returns>
        public double GetValue(string graphName, double x)
        {
            var graph = this.GetGraph(graphName);
            if (graph == null)
                return double.NaN;
            return graph.ValueAt(x);
        }

        /// <summary>
        /// Samples all graphs at regular X positions. The positions are minX, minX + step, ... up to the last full step
        /// below maxX, followed by maxX itself. Example: minX 0, maxX 1, step 0.3 gives 0, 0.3, 0.6, 1.
        /// </summary>
        /// <param name="minX">The first position</param>
        /// <param name="maxX">The last position</param>
        /// <param name="step">The distance between positions, greater than 0</param>
        /// <returns>One row of values per graph (NaN where the graph is undefined) and the names of the graphs</returns>
        public (List<List<double>>, List<string>) Sample(double minX, double maxX, double step)
        {
            return this.Sample(minX, maxX, step, this.Graphs);
        }

        /// <summary>
        /// Samples the graphs of one Z layer, like <see cref="Sample(double, double, double)"/>
        /// </summary>
        /// <param name="minX">The first position</param>
        /// <param name="maxX">The last position</param>
        /// <param name="step">The distance between positions, greater than 0</param>
        /// <param name="zIndex">The index of the Z layer</param>
        /// <returns>One row of values per graph of the layer and the names of those graphs</returns>
        public (List<List<double>>, List<string>) Sample(double minX, double maxX, double step, int zIndex)
        {
            if (zIndex < 0 || zIndex >= this.ZAxis.Count)
                throw new ArgumentOutOfRangeException(nameof(zIndex));
            return this.Sample(minX, maxX, step, this.Graphs.Where(x => x.ZIndex == zIndex));
        }

        /// <summary>
        /// Returns the X positions that <see cref="Sample(double, double, double)"/> uses
        /// </summary>
        /// <param name="minX">The first position</param>
        /// <param name="maxX">The last position</param>
        /// <param name="step">The distance between positions, greater than 0</param>
        private static List<double> SamplePositions(double minX, double maxX, double step)
        {
            if (!(step > 0.0) || double.IsInfinity(step))
                throw new ArgumentOutOfRangeException(nameof(step), "The step has to be greater than 0");
            if (maxX < minX)
                throw new ArgumentException("maxX has to be at least minX", nameof(maxX));

            int count = (int)Math.Floor((maxX - minX) / step) + 1;
            var positions = new List<double>(count);
            for (int i = 0; i < count - 1; i++)
                positions.Add(minX + step * i);
            positions.Add(maxX);
            return positions;
        }

        /// <inheritdoc />
        public override MultiValuePointer CreateNewPointer()
        {
            var graph = this.Graphs.FirstOrDefault();
            if (graph != null && graph.Points.Count > 0)
                return new MultiValueFunctionPointer(this, graph.Name, graph.Points[0].X, graph.Points[0].Y);
            return new MultiValueFunctionPointer(this, graph?.Name, this.minX, this.minY);
        }

        /// <inheritdoc />
        public override MultiValuePointer CreateNewPointer(MultiValuePointer source)
        {
            if (source is MultiValueFunctionPointer fp)
                return new MultiValueFunctionPointer(this, fp.GraphName, fp.AxisValueX, fp.AxisValueY);
            return this.CreateNewPointer();
        }

        /// <inheritdoc />
        public override MultiValue Clone()
        {
            return new MultiValueFunction(this.Name, this.MVUnitX, this.MVUnitY, this.MVUnitZ, this.minX, this.minY, this.maxX, this.maxY,
                this.ZAxis, this.Graphs.Select(x => x.Clone()));
        }

        private (List<List<double>>, List<string>) Sample(double minX, double maxX, double step, IEnumerable<MultiValueFunctionGraph> graphs)
        {
            var positions = SamplePositions(minX, maxX, step);
            var rows = new List<List<double>>();
            var names = new List<string>();
            foreach (var graph in graphs)
            {
                rows.Add(positions.Select(x => graph.ValueAt(x)).ToList());
                names.Add(graph.Name);
            }
            return (rows, names);
        }

        private void SetBounds(double minX, double minY, double maxX, double maxY)
        {
            if (double.IsNaN(minX) || double.IsNaN(minY) || double.IsNaN(maxX) || double.IsNaN(maxY))
                throw new ArgumentException("The borders of a function field have to be numbers");
            if (maxX < minX || maxY < minY)
                throw new ArgumentException("The maximum of a border may not be smaller than its minimum");

            this.minX = minX;
            this.minY = minY;
            this.maxX = maxX;
            this.maxY = maxY;
        }

        private void CheckGraph(MultiValueFunctionGraph graph)
        {
            if (graph == null)
                throw new ArgumentNullException(nameof(graph));
            if (graph.ZIndex < 0 || (this.ZAxis != null && graph.ZIndex >= this.ZAxis.Count))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "The graph \"{0}\" refers to the Z layer {1}, which does not exist", graph.Name, graph.ZIndex));
        }

        private void AttachGraph(MultiValueFunctionGraph graph)
        {
            graph.Points.CollectionChanged += this.Graph_PointsChanged;
            graph.PropertyChanged += this.Graph_PropertyChanged;
        }

        private void DetachGraph(MultiValueFunctionGraph graph)
        {
            graph.Points.CollectionChanged -= this.Graph_PointsChanged;
            graph.PropertyChanged -= this.Graph_PropertyChanged;
        }

        private void Graphs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (MultiValueFunctionGraph g in e.OldItems)
                    this.DetachGraph(g);
            if (e.NewItems != null)
                foreach (MultiValueFunctionGraph g in e.NewItems)
                {
                    this.CheckGraph(g);
                    this.AttachGraph(g);
                }
            this.NotifyValueChanged();
        }

        private void Graph_PointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.NotifyValueChanged();
        }

        private void Graph_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A renamed or moved graph changes what pointers addressing it by name read
            this.NotifyValueChanged();
        }

        /// <summary>
        /// Points to a position on a graph (by name) of a <see cref="MultiValueFunction"/>. The value read is the graph's
        /// value at <see cref="AxisValueX"/>.
        /// </summary>
        public class MultiValueFunctionPointer : MultiValuePointer
        {
            private static readonly string[] axes = new string[] { "X" };

            /// <summary>
            /// The function field this pointer points into
            /// </summary>
            public MultiValueFunction Function { get; }
            /// <summary>
            /// The name of the graph
            /// </summary>
            public string GraphName { get; }
            /// <summary>
            /// The position on the X axis
            /// </summary>
            public double AxisValueX { get; }
            /// <summary>
            /// The Y position picked together with <see cref="AxisValueX"/>. The value read is taken from the graph, not from here.
            /// </summary>
            public double AxisValueY { get; }

            /// <inheritdoc />
            public override IReadOnlyList<string> OffsetAxes => axes;

            /// <summary>
            /// Creates a new pointer
            /// </summary>
            /// <param name="function">The function field</param>
            /// <param name="graphName">The name of the graph</param>
            /// <param name="axisValueX">The position on the X axis</param>
            /// <param name="axisValueY">The picked Y position</param>
            public MultiValueFunctionPointer(MultiValueFunction function, string graphName, double axisValueX, double axisValueY)
                : base(function)
            {
                this.Function = function;
                this.GraphName = graphName;
                this.AxisValueX = axisValueX;
                this.AxisValueY = axisValueY;
            }

            /// <inheritdoc />
            public override double GetValue(double[] offsets)
            {
                if (offsets == null || offsets.Length != 1)
                    throw new ArgumentException("One offset is needed", nameof(offsets));
                return this.Function.GetValue(this.GraphName, this.AxisValueX + offsets[0]);
            }

            /// <inheritdoc />
            public override bool IsSamePointer(MultiValuePointer other)
            {
                return other is MultiValueFunctionPointer fp && fp.Function == this.Function &&
                    fp.GraphName == this.GraphName && fp.AxisValueX == this.AxisValueX;
            }

            /// <inheritdoc />
            protected override string GetOffsetUnit(int axisIndex)
            {
                return this.Function.MVUnitX;
            }
        }
    }
}
