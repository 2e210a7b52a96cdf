// Stand-in for the outside library ObjLoader: the data read from an OBJ file.
using System.Collections.Generic;

namespace ObjLoader.Loader.Loaders
{
    /// <summary>
    /// Everything read from one OBJ file. Vertices, Normals and Textures are in file order (index 0 is OBJ index 1).
    /// </summary>
    public class LoadResult
    {
        public IList<Vertex> Vertices { get; } = new List<Vertex>();
        public IList<Normal> Normals { get; } = new List<Normal>();
        public IList<Texture> Textures { get; } = new List<Texture>();
        public IList<Group> Groups { get; } = new List<Group>();
        public IList<Material> Materials { get; } = new List<Material>();
    }

    /// <summary>A position (v).</summary>
    public struct Vertex
    {
        public Vertex(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float X { get; }
        public float Y { get; }
        public float Z { get; }
    }

    /// <summary>A normal (vn).</summary>
    public struct Normal
    {
        public Normal(float x, float y, float z) { X = x; Y = y; Z = z; }
        public float X { get; }
        public float Y { get; }
        public float Z { get; }
    }

    /// <summary>A texture coordinate (vt).</summary>
    public struct Texture
    {
        public Texture(float x, float y) { X = x; Y = y; }
        public float X { get; }
        public float Y { get; }
    }

    /// <summary>
    /// A named group of faces (g or o); faces before the first g/o go to the group "default".
    /// </summary>
    public class Group
    {
        public Group(string name) { Name = name; }
        public string Name { get; }
        /// <summary>The material chosen with usemtl when the group started or later, or null.</summary>
        public Material Material { get; set; }
        public IList<Face> Faces { get; } = new List<Face>();
    }

    /// <summary>
    /// One face (f): its corners in file order.
    /// </summary>
    public class Face
    {
        private readonly List<FaceVertex> vertices = new List<FaceVertex>();

        public int Count { get { return vertices.Count; } }
        public FaceVertex this[int i] { get { return vertices[i]; } }

        internal void Add(FaceVertex vertex) { vertices.Add(vertex); }
    }

    /// <summary>
    /// One corner of a face. Indices are 1-based into LoadResult's lists (negative OBJ indices are
    /// resolved); 0 means the corner has no texture coordinate or normal.
    /// </summary>
    public struct FaceVertex
    {
        public FaceVertex(int vertexIndex, int textureIndex, int normalIndex)
        {
            VertexIndex = vertexIndex;
            TextureIndex = textureIndex;
            NormalIndex = normalIndex;
        }
        public int VertexIndex { get; }
        public int TextureIndex { get; }
        public int NormalIndex { get; }
    }

    /// <summary>A material named in an MTL file (newmtl) or chosen with usemtl.</summary>
    public class Material
    {
        public Material(string name) { Name = name; }
        public string Name { get; }
    }
}
