using GeometryViewer.Model.CommunicationTransfer;

namespace GeometryViewer.IO
{
    /// <summary>
    /// The viewer (or a stand-in) for which geometry files are loaded: gives access to the resources the files belong to
    /// </summary>
    public interface ILoaderGeometryViewerInstance
    {
        /// <summary>
        /// The exchange through which resource files are found
        /// </summary>
        ILoaderGeometryExchange LoaderGeometryExchange { get; }
    }
}
