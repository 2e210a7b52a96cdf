using System;

namespace GeometryViewer.Model.Geometry
{
    /// <summary>
    /// The use of a <see cref="Face"/> in a <see cref="Volume"/>, with the side of the face that points out of the volume
    /// </summary>
    public class PFace
    {
        public Face Face { get; }

        public Volume Volume { get; }

        /// <summary>
        /// Forward when the face normal points out of the volume, Backward when it points into it
        /// </summary>
        public GeometricOrientation Orientation { get; internal set; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="orientation">The side of the face that points out of the volume</param>
        public PFace(Face face, Volume volume, GeometricOrientation orientation)
        {
            if (face == null)
                throw new ArgumentNullException(nameof(face));
            this.Face = face;
            this.Volume = volume;
            this.Orientation = orientation;
        }
    }
}
