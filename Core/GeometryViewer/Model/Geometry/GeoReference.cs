using SIMULTAN.Util;
using System;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// Ties a vertex of the model to a position on the earth (X = longitude, Y = latitude in degrees, Z = height in meters)
    /// </summary>
    public class GeoReference : PropertyChangedBase
    {
        private Point3D referencePoint;

        /// <summary>
        /// The referenced vertex
        /// </summary>
        public Vertex Vertex { get; }

        /// <summary>
        /// The position on the earth: longitude (X), latitude (Y), height (Z)
        /// </summary>
        public Point3D ReferencePoint
        {
            get { return referencePoint; }
            set { SetProperty(ref referencePoint, value); }
        }

        /// <summary>
        /// Creates a new geo reference
        /// </summary>
        /// <param name="referencePoint">Longitude, latitude and height</param>
        public GeoReference(Vertex vertex, Point3D referencePoint)
        {
            if (vertex == null)
                throw new ArgumentNullException(nameof(vertex));
            this.Vertex = vertex;
            this.referencePoint = referencePoint;
        }
    }
}
