using SIMULTAN.Util;
using System.Windows;
using System.Windows.Media.Media3D;

namespace ParameterStructure.SitePlanner
{
    /// <summary>
    /// Ties a point of a map image to a geographic position
    /// </summary>
    public class ImageGeoReference : PropertyChangedBase
    {
        private double imageX, imageY;
        private double referenceX, referenceY, referenceZ;

        /// <summary>
        /// The point in the image, normalized: (0,0) is the top left and (1,1) the bottom right corner
        /// </summary>
        public Point ImagePosition
        {
            get { return new Point(this.imageX, this.imageY); }
            set
            {
                if (this.imageX != value.X || this.imageY != value.Y)
                {
                    this.imageX = value.X;
                    this.imageY = value.Y;
                    this.NotifyPropertyChanged(nameof(ImagePosition));
                }
            }
        }

        /// <summary>
        /// The geographic position of the point (X = latitude, Y = longitude, Z = height)
        /// </summary>
        public Point3D ReferencePoint
        {
            get { return new Point3D(this.referenceX, this.referenceY, this.referenceZ); }
            set
            {
                if (this.referenceX != value.X || this.referenceY != value.Y || this.referenceZ != value.Z)
                {
                    this.referenceX = value.X;
                    this.referenceY = value.Y;
                    this.referenceZ = value.Z;
                    this.NotifyPropertyChanged(nameof(ReferencePoint));
                }
            }
        }

        internal double ImageX => this.imageX;
        internal double ImageY => this.imageY;
        internal double ReferenceX => this.referenceX;
        internal double ReferenceY => this.referenceY;
        internal double ReferenceZ => this.referenceZ;

        /// <summary>
        /// Creates a new geo reference
        /// </summary>
        public ImageGeoReference(Point imagePosition, Point3D referencePoint)
            : this(imagePosition.X, imagePosition.Y, referencePoint.X, referencePoint.Y, referencePoint.Z)
        { }

        internal ImageGeoReference(double imageX, double imageY, double referenceX, double referenceY, double referenceZ)
        {
            this.imageX = imageX;
            this.imageY = imageY;
            this.referenceX = referenceX;
            this.referenceY = referenceY;
            this.referenceZ = referenceZ;
        }
    }
}
