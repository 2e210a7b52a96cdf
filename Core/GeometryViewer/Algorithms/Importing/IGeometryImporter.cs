namespace GeometryViewer.Algorithms.Importing
{
    /// <summary>
    /// Reads a triangle mesh from a file of some format
    /// </summary>
    public interface IGeometryImporter
    {
        /// <summary>
        /// Reads the file
        /// </summary>
        /// <param name="path">The path of the file</param>
        GeometryImporterResult Import(string path);
    }
}
