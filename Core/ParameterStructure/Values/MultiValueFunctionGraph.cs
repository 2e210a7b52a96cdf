using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ParameterStructure.Values
{
    /// <summary>
    /// A point of a <see cref="MultiValueFunctionGraph"/>
    /// </summary>
    public struct MultiValueFunctionPoint
    {
        /// <summary>
        /// The X coordinate
        /// </summary>
        public double X { get; }
        /// <summary>
        /// The Y coordinate (the function value at <see cref="X"/>)
        /// </summary>
        public double Y { get; }

        /// <summary>
        /// Creates a new point
        /// </summary>
        /// <param name="x">The X coordinate</param>
        /// <param name="y">The Y coordinate</param>
        public MultiValueFunctionPoint(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }
    }

    /// <summary>
    /// One graph of a <see cref="MultiValueFunction"/>: a polyline with ascending X coordinates on one Z layer.
    /// Between its points the graph is linear; outside of its first and last X it is undefined.
    /// </summary>
    public class MultiValueFunctionGraph : PropertyChangedBase
    {
        /// <summary>
        /// The name of the graph. Pointers address graphs by name.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set { this.SetProperty(ref this.name, value); }
        }
        private string name;

        /// <summary>
        /// The index of the Z layer (into <see cref="MultiValueFunction.ZAxis"/>) the graph belongs to
        /// </summary>
        public int ZIndex
        {
            get { return this.zIndex; }
            set { this.SetProperty(ref this.zIndex, value); }
        }
        private int zIndex;

        /// <summary>
        /// The points of the graph, ordered by ascending X. Points with equal X describe a jump; the value at such an X is
        /// the Y of the first of them.
        /// </summary>
        public ObservableCollection<MultiValueFunctionPoint> Points { get; }

        /// <summary>
        /// Creates a new graph
        /// </summary>
        /// <param name="zIndex">The index of the Z layer</param>
        /// <param name="points">The points, ordered by ascending X</param>
        public MultiValueFunctionGraph(string name, int zIndex, IEnumerable<MultiValueFunctionPoint> points)
        {
            if (points == null)
                throw new ArgumentNullException(nameof(points));
            var list = points.ToList();
            for (int i = 1; i < list.Count; i++)
            {
                if (list[i].X < list[i - 1].X)
                    throw new ArgumentException("The points of a graph have to be ordered by ascending X", nameof(points));
            }
            this.name = name;
            this.zIndex = zIndex;
            this.Points = new ObservableCollection<MultiValueFunctionPoint>(list);
        }

        /// <summary>
        /// The function value at the given X, interpolated linearly between the neighbouring points
        /// </summary>
        /// <param name="x">The X coordinate</param>
        /// <returns>The value; NaN when x lies outside of the graph or the graph has no points</returns>
        public double ValueAt(double x)
        {
            if (this.Points.Count == 0 || double.IsNaN(x))
                return double.NaN;
            if (x < this.Points[0].X || x > this.Points[this.Points.Count - 1].X)
                return double.NaN;

            for (int i = 0; i < this.Points.Count; i++)
            {
                var p = this.Points[i];
                if (p.X == x)
                    return p.Y;
                if (p.X > x)
                {
                    var prev = this.Points[i - 1];
                    double t = (x - prev.X) / (p.X - prev.X);
                    return prev.Y + (p.Y - prev.Y) * t;
                }
            }
            return double.NaN;
        }

        /// <summary>
        /// Creates a copy of the graph
        /// </summary>
        /// <returns>A new graph with the same name, layer and points</returns>
        public MultiValueFunctionGraph Clone()
        {
            return new MultiValueFunctionGraph(this.name, this.zIndex, this.Points);
        }
    }
}
