using System;
using System.Collections.Generic;
using System.Linq;
using SharpDX;

namespace GeometryViewer.Algorithms.Converter
{
    /// <summary>
    /// Utilities for converting model elements to our internal 3D data structures
    /// </summary>
    public static class ConverterUtils
    {
        /// <summary>
        /// Combines multiple meshes into one mesh
        /// </summary>
        /// <param name="meshes">The meshes to combine</param>
        /// <returns>Combined mesh vertices, normals, indices</returns>
        public static (List<Vector3> Vertices, List<Vector3> Normals, List<int> Indices) CombineMeshes(List<(IEnumerable<Vector3> Vertices, IEnumerable<Vector3> Normals, IEnumerable<int> Indices)> meshes)
        {
            // An empty input list yields three empty lists.
            List<Vector3> combined_vertices = new List<Vector3>();
            List<Vector3> combined_normals = new List<Vector3>();
            List<int> combined_indices = new List<int>();

            foreach (var mesh in meshes)
            {
                // Each mesh's indices are local to its own vertex list, so they are shifted by the
                // vertex count gathered so far. Example: after meshes with 4 and 6 vertices, the
                // third mesh's index 0 becomes 10.
                int offset = combined_vertices.Count;

                combined_vertices.AddRange(mesh.Vertices);
                // Normals are appended in the same order as vertices, so both lists stay aligned
                // only if every mesh supplies one normal per vertex.
                combined_normals.AddRange(mesh.Normals);
                combined_indices.AddRange(mesh.Indices.Select(x => x + offset));
            }

            return (combined_vertices, combined_normals, combined_indices);
        }

    }
}
