using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Util
{
    /// <summary>
    /// Extension methods for sequences of points
    /// </summary>
    public static class PointExtensions
    {
        /// <summary>
        /// Returns the average (centroid) of the points selected from a sequence
        /// </summary>
        /// <param name="source">The elements</param>
        /// <param name="selector">Selects the point of an element</param>
        /// <exception cref="InvalidOperationException">When the sequence is empty</exception>
        public static Point3D Average<T>(this IEnumerable<T> source, Func<T, Point3D> selector)
        {
            Vector3D sum = new Vector3D(0, 0, 0);
            int count = 0;
            foreach (var item in source)
            {
                sum += (Vector3D)selector(item);
                count++;
            }

            if (count == 0)
                throw new InvalidOperationException("Sequence contains no elements");

            return (Point3D)(sum / count);
        }
    }
}
