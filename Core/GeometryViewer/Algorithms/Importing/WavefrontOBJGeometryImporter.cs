/*
 * Reads a Wavefront OBJ file through the ObjLoader library and turns its faces into one indexed
 * triangle mesh of points, per-vertex normals and triangle indices. Import creates a loader that
 * opens material files relative to the OBJ's folder, loads every group, and walks each face in
 * turn. Each distinct pair of position index and normal index becomes one output vertex, which
 * later faces reuse through a map shared across all groups. Triangles are copied as they are,
 * quads are split into two triangles, and faces with any other corner count are left out. The
 * importer is reached through a single, lazily created instance.
 */
using ObjLoader.Loader.Loaders;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Media3D;

namespace GeometryViewer.Algorithms.Importing
{
    public class WavefrontOBJGeometryImporter : IGeometryImporter
    {
        /// <summary>
        /// Opens the material library files named inside the OBJ, relative to a folder fixed at
        /// construction.
        /// </summary>
        class AbsoluteMaterialStreamProvider : IMaterialStreamProvider
        {
            private string absolutePath;
            public AbsoluteMaterialStreamProvider(string absolutePath)
            {
                this.absolutePath = absolutePath;
            }
            public Stream Open(string materialFilePath)
            {
                // If materialFilePath is itself absolute, Path.Combine returns it unchanged.
                // FileShare.ReadWrite lets the file be read while another program has it open for
                // writing.
                return File.Open(Path.Combine(absolutePath, materialFilePath), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
        }


        static private WavefrontOBJGeometryImporter instance = null;
        /// <summary>
        /// The instance is created on first read and reused by every later call.
        /// </summary>
        static public WavefrontOBJGeometryImporter Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new WavefrontOBJGeometryImporter();
                }
                return instance;
            }
        }

        private WavefrontOBJGeometryImporter()
        {
        }

        /// <summary>
        /// Each call returns a new result. Vertices and Normals stay parallel, so Vertices[k] and
        /// Normals[k] describe the same output vertex, and every three Indices entries form one
        /// triangle.
        /// </summary>
        public GeometryImporterResult Import(string path)
        {
            GeometryImporterResult result = new GeometryImporterResult();

            var objLoaderFactory = new ObjLoaderFactory();
            // Material files are looked up beside the OBJ file itself.
            var directoyPath = Path.GetDirectoryName(path);
            var objLoader = objLoaderFactory.Create(new AbsoluteMaterialStreamProvider(directoyPath));

            // The OBJ stream stays open only while loading and conversion run.
            using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var loadResult = objLoader.Load(fileStream);

                // Maps an OBJ (position, normal) index pair to its output vertex index. For
                // example, corners 5/2 and 5/3 become two output vertices, while a second use of
                // 5/2 reuses the first.
                Dictionary<(int vertex, int normal), int> vertexMap = new Dictionary<(int vertex, int normal), int>();
                foreach (var group in loadResult.Groups)
                {
                    foreach (var face in group.Faces)
                    {
                        if (face.Count == 3)
                        {
                            for (int i = 0; i < 3; i++)
                            {
                                // OBJ indices start at 1, while the loader's lists start at 0.
                                // A normal index of 0 means the face gives no normal.
                                var vertex = loadResult.Vertices[face[i].VertexIndex - 1];
                                // When there is no normal index, the output normal is built from
                                // default(Normal).
                                var normal = face[i].NormalIndex > 0 ? loadResult.Normals[face[i].NormalIndex - 1] : default(Normal);
                                var key = (face[i].VertexIndex, face[i].NormalIndex);

                                if (!vertexMap.ContainsKey(key))
                                {
                                    result.Vertices.Add(new Point3D(vertex.X, vertex.Y, vertex.Z));
                                    result.Normals.Add(new Vector3D(normal.X, normal.Y, normal.Z));
                                    vertexMap[key] = result.Vertices.Count - 1;
                                }
                                result.Indices.Add(vertexMap[key]);
                            }
                        }
                        else if (face.Count == 4)
                        {
                            // The first triangle of the quad uses corners 0, 1 and 2.
                            for (int i = 0; i < 3; i++)
                            {
                                var vertex = loadResult.Vertices[face[i].VertexIndex - 1];
                                var normal = face[i].NormalIndex > 0 ? loadResult.Normals[face[i].NormalIndex - 1] : default(Normal);
                                var key = (face[i].VertexIndex, face[i].NormalIndex);

                                if (!vertexMap.ContainsKey(key))
                                {
                                    result.Vertices.Add(new Point3D(vertex.X, vertex.Y, vertex.Z));
                                    result.Normals.Add(new Vector3D(normal.X, normal.Y, normal.Z));
                                    vertexMap[key] = result.Vertices.Count - 1;
                                }
                                result.Indices.Add(vertexMap[key]);
                            }

                            for (int i = 0; i < 3; i++)
                            {
                                // For i = 0, 1 and 2 this gives corners 2, 3 and 0. The second
                                // triangle therefore shares the diagonal 0–2 with the first and
                                // keeps the same winding order.
                                int index = (i + 2) % 4;
                                var vertex = loadResult.Vertices[face[index].VertexIndex - 1];
                                var normal = face[index].NormalIndex > 0 ? loadResult.Normals[face[index].NormalIndex - 1] : default(Normal);
                                var key = (face[index].VertexIndex, face[index].NormalIndex);

                                if (!vertexMap.ContainsKey(key))
                                {
                                    result.Vertices.Add(new Point3D(vertex.X, vertex.Y, vertex.Z));
                                    result.Normals.Add(new Vector3D(normal.X, normal.Y, normal.Z));
                                    vertexMap[key] = result.Vertices.Count - 1;
                                }
                                result.Indices.Add(vertexMap[key]);
                            }
                        }
                    }
                }
            }

            return result;
        }
    }
}
