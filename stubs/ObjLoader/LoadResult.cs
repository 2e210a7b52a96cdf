// Stand-in for the outside library ObjLoader: the data read from an OBJ file.
using System.Collections.Generic;

namespace ObjLoader.Loader.Loaders
{
    /// <summary>
    /// Everything read from one OBJ file. Vertices and Normals are in file order (index 0 is OBJ index 1).
    /// </summary>
    public class LoadResult
    {
        public IList<Vertex> Vertices { get; } = new List<Vertex>();
        public IList<Normal> Normals { get; } = new List<Normal>();
        public IList<Group> Groups { get; } = new List<Group>();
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

    /// <summary>
    /// A group of faces (g or o); faces before the first g/o go to a group of their own.
    /// </summary>
    public class Group
    {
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
    /// resolved); 0 means the corner has no normal.
    /// </summary>
    public struct FaceVertex
    {
        public FaceVertex(int vertexIndex, int normalIndex)
        {
            VertexIndex = vertexIndex;
            NormalIndex = normalIndex;
        }
        public int VertexIndex { get; }
        public int NormalIndex { get; }
    }
}
