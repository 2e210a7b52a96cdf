using GeometryViewer.Model.Geometry;
using System.Collections.Generic;
using System.Linq;

namespace GeometryViewer.Model
{
    static class GeometrySelectionModeMethods
    {
        /// <summary>
        /// Filters the collection of <paramref name="elements"/> selecting only elements that are displayed in the current mode
        /// </summary>
        /// <param name="elements">The elements to be filtered</param>
        /// <returns>A collection containing only elements that match the current mode</returns>
        public static IEnumerable<BaseGeometry> FilterElementsBySelectionMode(this GeometrySelectionMode mode, IEnumerable<BaseGeometry> elements)
        {
            // Each branch materializes with ToList, so the result is a snapshot and the input is
            // enumerated once. Type tests with "is" also match subclasses and drop null entries.
            // Any other mode returns every element, nulls included.
            switch (mode)
            {
                case GeometrySelectionMode.Vertices:
                    return elements.Where((x) => x is Vertex).ToList();
                case GeometrySelectionMode.Edges:
                    return elements.Where((x) => x is Edge).ToList();
                case GeometrySelectionMode.Faces:
                    return elements.Where((x) => x is Face).ToList();
                case GeometrySelectionMode.Volumes:
                    return elements.Where((x) => x is Volume).ToList();
                default:
                    return elements.ToList();
            }
        }
    }
}
