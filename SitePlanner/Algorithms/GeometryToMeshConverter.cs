/*
 * Builds HelixToolkit SharpDX line and mesh geometry from model data: wireframe grids and masked
 * textured quads from a 2D point array, an empty dynamic mesh model, a flat tessellated plane, and
 * a refill of an existing mesh from a list of faces. The grid methods treat the first array index
 * as columns and the second as rows. UpdateModel needs a model whose geometry already holds
 * Positions, Indices, Colors and Normals collections, such as the one CreateEmptyMeshModel
 * returns. It clears those collections, refills them in place, then reassigns them. Each face's
 * color comes from FaceColor.
 */
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model.Geometry;
using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Color = System.Windows.Media.Color;
using MeshGeometry3D = HelixToolkit.Wpf.SharpDX.MeshGeometry3D;
using DiffuseMaterial = HelixToolkit.Wpf.SharpDX.DiffuseMaterial;

namespace SitePlanner.Algorithms
{
    /// <summary>
    /// Toolkit to convert geometry from model to view
    /// </summary>
    public static class GeometryToMeshConverter
    {
        /// <summary>
        /// From each vertex (i, j) the nested loops add the edge to (i + 1, j) and to (i, j + 1).
        /// The edges of the last row and the last column are added separately afterwards. For a 3
        /// by 2 array, cols = 2 and rows = 1. The nested loops then add 4 lines, the row loop adds
        /// 2 and the column loop adds 1, giving 7 edges in total.
        /// </summary>
        public static LineGeometry3D CreateGridLineGeometry(Point3D[,] vertices)
        {
            var mb = new LineBuilder();

            var cols = vertices.GetLength(0) - 1;
            var rows = vertices.GetLength(1) - 1;
            for (int i = 0; i < cols; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    mb.AddLine(vertices[i, j].ToVector3(), vertices[i + 1, j].ToVector3());
                    mb.AddLine(vertices[i, j].ToVector3(), vertices[i, j + 1].ToVector3());
                }
            }
            for (int i = 0; i < cols; i++)
            {
                mb.AddLine(vertices[i, rows].ToVector3(), vertices[i + 1, rows].ToVector3());
            }
            for (int j = 0; j < rows; j++)
            {
                mb.AddLine(vertices[cols, j].ToVector3(), vertices[cols, j + 1].ToVector3());
            }

            return mb.ToLineGeometry3D();
        }

        /// <summary>
        /// Draws the grid lines white and 1 unit thick. Distance fading is switched off, so the
        /// near and far fading distances only take effect if it is enabled later.
        /// </summary>
        public static LineMaterialGeometryModel3D CreateGridLineModel(Point3D[,] vertices)
        {
            var lines = new LineMaterialGeometryModel3D();
            lines.Geometry = CreateGridLineGeometry(vertices);
            lines.Material = new LineMaterial
            {
                Color = Colors.White,
                Smoothness = 2,
                Thickness = 1,
                EnableDistanceFading = false,
                FadingNearDistance = 1000,
                FadingFarDistance = 2000
            };

            return lines;
        }

        /// <summary>
        /// Adds one quad per grid cell where at least one of the cell's four corners is set in the
        /// mask. texCoords and mask must be at least as large as vertices in both dimensions.
        /// </summary>
        public static MeshGeometry3D CreateGridPlaneGeometry(Point3D[,] vertices, System.Windows.Point[,] texCoords, bool[,] mask)
        {
            var b = new MeshBuilder(false, true, false);

            for (int i = 0; i < vertices.GetLength(0) - 1; i++)
            {
                for (int j = 0; j < vertices.GetLength(1) - 1; j++)
                {
                    // Corners and texture coordinates are passed in the same order, (i,j),
                    // (i,j+1), (i+1,j+1), (i+1,j), so each position keeps its own texture
                    // coordinate.
                    if (mask[i, j] || mask[i + 1, j] || mask[i, j + 1] || mask[i + 1, j + 1])
                        b.AddQuad(vertices[i, j].ToVector3(), vertices[i, j + 1].ToVector3(), vertices[i + 1, j + 1].ToVector3(), vertices[i + 1, j].ToVector3(),
                                  texCoords[i, j].ToVector2(), texCoords[i, j + 1].ToVector2(), texCoords[i + 1, j + 1].ToVector2(), texCoords[i + 1, j].ToVector2());
                }
            }

            return b.ToMeshGeometry3D();
        }

        /// <summary>
        /// Allocates all four vertex collections and marks the geometry dynamic, so UpdateModel can
        /// clear and refill them later. The model starts with no material and an identity
        /// translation.
        /// </summary>
        public static MeshGeometryModel3D CreateEmptyMeshModel()
        {
            var meshGrid = new MeshGeometry3D()
            {
                Positions = new Vector3Collection(),
                Colors = new Color4Collection(),
                Indices = new IntCollection(),
                Normals = new Vector3Collection(),
                IsDynamic = true
            };

            var model = new MeshGeometryModel3D
            {
                Geometry = meshGrid,
                Transform = new TranslateTransform3D(0, 0, 0),
                Material = null,
                DataContext = null,
                IsTransparent = false
            };

            return model;
        }

        /// <summary>
        /// Lays out a (tessX+1) by (tessY+1) vertex grid in the XZ plane at y = 0, centred on the
        /// origin. Texture coordinates run from 0 to 1. For example, with width 10 and tessX 2, x
        /// takes the values -5, 0 and 5.
        /// </summary>
        public static MeshGeometryModel3D CreatePlaneModel(float width, float height, int tessX, int tessY)
        {
            var mesh = new MeshGeometry3D()
            {
                Positions = new Vector3Collection(),
                Indices = new IntCollection(),
                TextureCoordinates = new Vector2Collection(),
                IsDynamic = false
            };

            //vertices
            for (int i = 0; i < tessX + 1; i++)
            {
                for (int j = 0; j < tessY + 1; j++)
                {
                    var u = ((float)i) / tessX;
                    var v = ((float)j) / tessY;

                    var x = -0.5f * width + u * width;
                    var z = -0.5f * height + v * height;

                    mesh.Positions.Add(new Vector3(x, 0, z));
                    mesh.TextureCoordinates.Add(new Vector2(u, v));
                }
            }

            //indices
            for (int i = 0; i < tessX; i++)
            {
                for (int j = 0; j < tessY; j++)
                {
                    // The vertex at (i, j) has index i*(tessY+1)+j. Each cell is split into two
                    // triangles. For tessX 2 and tessY 1, cell (0,0) gives the triangles 0,1,2 and
                    // 1,3,2.
                    mesh.Indices.Add(i * (tessY + 1) + j);
                    mesh.Indices.Add(i * (tessY + 1) + j + 1);
                    mesh.Indices.Add((i + 1) * (tessY + 1) + j);
                    mesh.Indices.Add(i * (tessY + 1) + j + 1);
                    mesh.Indices.Add((i + 1) * (tessY + 1) + j + 1);
                    mesh.Indices.Add((i + 1) * (tessY + 1) + j);
                }
            }

            var model = new MeshGeometryModel3D
            {
                Geometry = mesh,
                Transform = new TranslateTransform3D(0, 0, 0),
                Material = new DiffuseMaterial(),
                DataContext = null,
                IsTransparent = false
            };

            return model;
        }
        
        /// <summary>
        /// Update a given mesh with new polygons
        /// </summary>
        /// <param name="mesh">The mesh to update</param>
        /// <param name="faces">The faces to draw in the mesh</param>
        /// <param name="VerticesFromFaceLOD">Function to convert the faces to their level of detail</param>
        /// <param name="dataContext">The new data context of the updated mesh</param>
        public static void UpdateModel(MeshGeometryModel3D mesh, List<Face> faces, Func<Face, IEnumerable<Vertex>> VerticesFromFaceLOD, object dataContext)
        {
            // The cast requires the model's geometry to be a HelixToolkit MeshGeometry3D whose
            // four collections are not null.
            var meshGeometry = (MeshGeometry3D)mesh.Geometry;
            var positions = meshGeometry.Positions;
            var indices = meshGeometry.Indices;
            var colors = meshGeometry.Colors;
            var normals = meshGeometry.Normals;
            {
                // Clearing first makes each call replace the previous content. The data context is
                // set even if no face ends up visible.
                positions.Clear();
                indices.Clear();
                colors.Clear();
                normals.Clear();
                mesh.DataContext = dataContext;

                foreach (var face in faces)
                {
                    if (face.IsActuallyVisible)
                    {
                        // Only positions are taken from the level-of-detail vertices. Faces that
                        // are not visible contribute nothing.
                        var boundary = VerticesFromFaceLOD(face).Select(x => x.Position).ToList();

                        // With exactly one PFace, the counter-clockwise boundary normal is
                        // multiplied by that PFace's Orientation cast to int. Otherwise the normal
                        // is negated.
                        var normal = ((face.PFaces.Count == 1 ? (int)face.PFaces.First().Orientation : -1) * EdgeLoopAlgorithms.NormalCCW(boundary));

                        //ensure that all faces point in the same direction, instead of using the Face.Normal value
                        var triangulated = FaceAlgorithms.TriangulateBoundary(boundary, normal, GeometricOrientation.POSITIVE);
                        // The triangulation indexes into the extended boundary, not the original
                        // one, so those positions are the ones stored.
                        var positiveBoundary = triangulated.ExtendedBoundary;
                        var positiveNormal = normal;
                        var faceTriangulation = triangulated.Triangulation;

                        //boundaries
                        var indOffset = positions.Count;
                        positions.AddRange(positiveBoundary.Select(x => x.ToVector3()));
                        // Triangulation indices are local to the face, so they are shifted by the
                        // number of positions already stored. If 12 positions exist, local index 0
                        // becomes 12.
                        indices.AddRange(faceTriangulation.Select(x => x + indOffset));

                        //colors
                        for (int i = 0; i < positiveBoundary.Count; i++)
                        {
                            // One color and one normal are added per stored position, which keeps
                            // all four collections the same length. Every vertex of a face shares
                            // its flat normal, and the alpha is forced to 1.
                            var color = FaceColor(face);
                            colors.Add(new Color4(color.Red, color.Green, color.Blue, 1));
                            normals.Add(positiveNormal.ToVector3());
                        }
                    }
                }

                //update model
                meshGeometry.Positions = null;
                // The collections were changed in place, so each property is set to null before
                // the same collection is assigned again. This makes the geometry receive a new
                // value for every property instead of the same reference.
                meshGeometry.Positions = positions;
                meshGeometry.Colors = null;
                meshGeometry.Colors = colors;
                meshGeometry.Normals = null;
                meshGeometry.Normals = normals;
                meshGeometry.Indices = null;
                meshGeometry.Indices = indices;
            }
        }

        /// <summary>
        /// A face with no PFaces uses its own color. Otherwise it takes the volume color of its
        /// first PFace.
        /// </summary>
        private static Color4 FaceColor(Face face)
        {
            if (face.PFaces.Count == 0) return face.Color.Color.ToColor4();
            return face.PFaces[0].Volume.Color.Color.ToColor4();
        }
    }
}
