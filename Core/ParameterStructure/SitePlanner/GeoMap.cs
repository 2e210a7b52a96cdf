using ParameterStructure.Assets;
using SIMULTAN.Util;
using System.Collections.ObjectModel;

namespace ParameterStructure.SitePlanner
{
    /// <summary>
    /// A geo-referenced map: an image and the points that tie it to geographic positions. Stored in its own file.
    /// </summary>
    public class GeoMap : PropertyChangedBase
    {
        /// <summary>
        /// The file the map is stored in
        /// </summary>
        public ResourceFileEntry GeoMapFile { get; }

        /// <summary>
        /// The image of the map, null when no image is set
        /// </summary>
        public ResourceReference MapImageRes
        {
            get { return this.mapImageRes; }
            set { this.SetProperty(ref this.mapImageRes, value); }
        }
        private ResourceReference mapImageRes;

        /// <summary>
        /// The points that tie the image to geographic positions
        /// </summary>
        public ObservableCollection<ImageGeoReference> GeoReferences { get; } = new ObservableCollection<ImageGeoReference>();

        /// <summary>
        /// Creates a map without image
        /// </summary>
        /// <param name="geoMapFile">The file the map is stored in</param>
        public GeoMap(ResourceFileEntry geoMapFile)
        {
            this.GeoMapFile = geoMapFile;
        }
    }
}
