// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: the vertex data lists of a geometry.
using System.Collections.Generic;
using SharpDX;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>Positions or normals of a geometry.</summary>
    public class Vector3Collection : List<Vector3>
    {
        public Vector3Collection() { }
        public Vector3Collection(IEnumerable<Vector3> items) : base(items) { }
    }

    /// <summary>Texture coordinates of a geometry.</summary>
    public class Vector2Collection : List<Vector2>
    {
        public Vector2Collection() { }
        public Vector2Collection(IEnumerable<Vector2> items) : base(items) { }
    }

    /// <summary>Per-vertex colours of a geometry.</summary>
    public class Color4Collection : List<Color4>
    {
        public Color4Collection() { }
        public Color4Collection(int capacity) : base(capacity) { }
    }

    /// <summary>Vertex indices of a geometry (three per triangle, two per line).</summary>
    public class IntCollection : List<int>
    {
        public IntCollection() { }
        public IntCollection(IEnumerable<int> items) : base(items) { }
    }
}
