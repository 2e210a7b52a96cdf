using GeometryViewer.Model.Geometry;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GeometryViewer.Algorithms.Importing
{
    /// <summary>
    /// Caches imported geometry
    /// </summary>
    public class GeometryImporterCache
    {
        /// <summary>
        /// Keys are FileInfo objects; unless FileInfo overrides equality, a lookup only hits with
        /// the same instance that was cached, not just a FileInfo for the same path.
        /// </summary>
        Dictionary<FileInfo, GeometryImporterResult> cache;

        /// <summary>
        /// Creates a new instance of the GeometryCache
        /// </summary>
        public GeometryImporterCache()
        {
            cache = new Dictionary<FileInfo, GeometryImporterResult>();
        }

        /// <summary>
        /// Tries to get the stored geometry data for the specified file
        /// </summary>
        /// <param name="file">The file to search the geometry for</param>
        public GeometryImporterResult TryGetCachedImportedGeometry(FileInfo file)
        {
            if (this.cache.TryGetValue(file, out GeometryImporterResult data))
            {
                return data;
            }
            else
                return null;
        }

        /// <summary>
        /// Caches imported geometry data
        /// </summary>
        /// <param name="file">The file the geometry was imported from</param>
        /// <param name="geometry">The imported <c>GeometryModelData</c></param>
        public void CacheImportedGeometry(FileInfo file, GeometryImporterResult geometry)
        {
            //Clear cache if it is too big
            if (this.cache.Count >= 10)
                this.cache.Clear();

            //Store the new model data
            this.cache.Add(file, geometry);
        }

    }
}
