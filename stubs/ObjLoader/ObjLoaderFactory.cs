// Stand-in for the outside library ObjLoader: reads Wavefront OBJ text.
namespace ObjLoader.Loader.Loaders
{
    /// <summary>
    /// Opens the material (.mtl) files that an OBJ file names with mtllib. The stand-in reads no materials.
    /// </summary>
    public interface IMaterialStreamProvider
    {
        /// <summary>
        /// Opens the material file named in the OBJ file.
        /// </summary>
        System.IO.Stream Open(string materialFilePath);
    }

    /// <summary>
    /// Reads one OBJ file.
    /// </summary>
    public interface IObjLoader
    {
        /// <summary>
        /// Reads the OBJ text of the stream.
        /// </summary>
        LoadResult Load(System.IO.Stream lineStream);
    }

    /// <summary>
    /// Creates OBJ loaders.
    /// </summary>
    public class ObjLoaderFactory
    {
        /// <summary>
        /// Creates a loader. Materials are not read, so the provider is not asked for material files.
        /// </summary>
        public IObjLoader Create(IMaterialStreamProvider materialStreamProvider)
        {
            return new ObjTextLoader();
        }
    }
}
