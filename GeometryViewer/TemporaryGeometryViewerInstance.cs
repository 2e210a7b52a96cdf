using GeometryViewer.IO;
using GeometryViewer.Model.CommunicationTransfer;
using GeometryViewer.Model.Geometry;
using System.Collections.Generic;
using System.IO;

namespace GeometryViewer
{
    /// <summary>
    /// Temporary data repository for a separated GeometryViewer instance. To be completely replaced
    /// </summary>
    public class TemporaryGeometryViewerInstance : ILoaderGeometryViewerInstance
    {
        /// <summary>
        /// Stores the exchange as given, with no null check.
        /// </summary>
        public TemporaryGeometryViewerInstance(ILoaderGeometryExchange geometryExchange)
        {
            LoaderGeometryExchange = geometryExchange;
        }

        /// <inheritdoc />
        public ILoaderGeometryExchange LoaderGeometryExchange { get; }

        /// <inheritdoc />
        public Dictionary<int, (FileInfo file, GeometryModelData model)> GeometryModels
        {
            // Each read returns a new empty dictionary, so entries added by callers are never kept
            // and the count is always zero.
            get => new Dictionary<int, (FileInfo, GeometryModelData)>();
        }

        /// <summary>
        /// Discards its arguments; GeometryModels therefore never reflects added models.
        /// </summary>
        public void AddModel(int resourceKey, FileInfo file, GeometryModelData model)
        {
            // No-Op for now //
        }
    }
}
