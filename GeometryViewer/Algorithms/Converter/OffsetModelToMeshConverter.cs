/*
 * Turns an OffsetModel into HelixToolkit SharpDX render geometry: a grey, semi-transparent
 * triangle mesh of the offset faces, and a light grey line model of their boundary loops. The
 * public methods either create a model or refresh an existing one, and every path runs through one
 * of the two private UpdateMeshGeometry overloads. Those overloads clear the geometry's own
 * collections, refill them in place and then assign them back. The triangle path keeps one
 * triangulation per OffsetFace in the cache's TriangulationCache and rebuilds the buffers from
 * that cache on each call. A null invalidation list retriangulates every face, while a list
 * updates only the faces it names.
 */
using GeometryViewer.Model.Geometry;
using GeometryViewer.Model.OffsetSurface;
using HelixToolkit.Wpf.SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MeshGeometry3D = HelixToolkit.Wpf.SharpDX.MeshGeometry3D;

namespace GeometryViewer.Algorithms.Converter
{
    public static class OffsetModelToMeshConverter
    {
        /// <summary>
        /// Because no invalidation list is passed, the cache is cleared and refilled from every
        /// face of the model.
        /// </summary>
        public static MeshGeometryModel3D ModelToMesh(OffsetModel faces, GeometryConversionCache<OffsetFace> cache)
        {
            return FaceListToMesh(faces, cache);
        }

        /// <summary>
        /// Lines use no cache, so creation and every update rebuild all positions and indices from
        /// the model.
        /// </summary>
        public static LineGeometryModel3D ModelToLineMesh(OffsetModel faces)
        {
            return FaceListToLineMesh(faces);
        }

        /// <summary>
        /// Update the geometry of a mesh
        /// </summary>
        /// <param name="faces">The face list</param>
        /// <param name="model">The model to update</param>
        /// <param name="cache">Cache that stores per-face indices and vertices</param>
        /// <param name="invalidatedGeomtry">Geometries that have been modified</param>
        public static void UpdateGeometry(OffsetModel faces, MeshGeometryModel3D model, GeometryConversionCache<OffsetFace> cache,
            IEnumerable<Face> invalidatedGeomtry = null)
        {
            // The model's Geometry must be a MeshGeometry3D whose Positions, Normals and Indices
            // are already set, like the one FaceListToMesh builds, because the update reads and
            // refills those collections.
            UpdateMeshGeometry(faces, model.Geometry as MeshGeometry3D, cache, invalidatedGeomtry);
        }

        public static void UpdateGeometry(OffsetModel faces, LineGeometryModel3D model)
        {
            // Unlike the mesh overload, this always rebuilds every line and has no partial path.
            UpdateMeshGeometry(faces, model.Geometry as LineGeometry3D);
        }

        private static MeshGeometryModel3D FaceListToMesh(OffsetModel faces, GeometryConversionCache<OffsetFace> cache)
        {
            // The collections start empty so the update below can fill them, and later updates
            // reuse these same instances.
            var meshBuilder = new MeshGeometry3D()
            {
                IsDynamic = true,
                Positions = new Vector3Collection(),
                Normals = new Vector3Collection(),
                Indices = new IntCollection()
            };
            UpdateMeshGeometry(faces, meshBuilder, cache);

            // Diffuse alpha 0.5 together with IsTransparent gives a see-through grey surface, and
            // the zero specular colour removes highlights.
            var model = new MeshGeometryModel3D()
            {
                Geometry = meshBuilder,
                Transform = new TranslateTransform3D(0, 0, 0),
                DataContext = null,

                Material = new PhongMaterial()
                {
                    DiffuseColor = new SharpDX.Color4(0.8f, 0.8f, 0.8f, 0.5f),
                    SpecularColor = new SharpDX.Color4(0, 0, 0, 0)
                },
                IsTransparent = true
            };
            return model;
        }
        
        /// <summary>
        /// Update a Positions and Indiex Vector from a given face list
        /// </summary>
        /// <param name="offsetModel">The offset model</param>
        /// <param name="mesh">The mesh</param>
        /// <param name="cache">Cache that stores per-face indices and vertices</param>
        /// <param name="invalidatedGeomtry">Geometries that have been modified</param>
        private static void UpdateMeshGeometry(OffsetModel offsetModel, MeshGeometry3D mesh, GeometryConversionCache<OffsetFace> cache, IEnumerable<Face> invalidatedGeomtry = null)
        {
            // A full rebuild clears the cache first, so entries for faces that are no longer in
            // the model drop out.
            if (invalidatedGeomtry == null)
            {
                // Whole geometry needs to be updated
                cache.TriangulationCache.Clear();
                foreach (var face in offsetModel.Faces.Values)
                {
                    // Each face is triangulated with its openings and normal, and the result is
                    // always requested for the POS orientation.
                    var triangulationResult = Geometric.FaceAlgorithms.Triangulate(
                        face.Boundary,
                        face.Openings.Values,
                        face.Face.Normal,
                        GeometricOrientation.POS);

                    // Add triangulation result to cache (convert Media3DPoints to Sharp.Dx Vector3)
                    cache.TriangulationCache[face] = (triangulationResult.positions.Select(x => x.ToVector3()).ToList(),
                        triangulationResult.indices,
                        face.Face.Normal.ToVector3());
                }
            }
            else
            {
                // Only part of the geometry is invalidated. Update cache based on the invalid geometry
                foreach (var face in invalidatedGeomtry)
                {
                    // Steps from NEG to POS in increments of 2 and looks up the offset face stored
                    // under each (face, orientation) key.
                    for (GeometricOrientation o = GeometricOrientation.NEG; o <= GeometricOrientation.POS; o += 2)
                    {
                        var offsetFace = offsetModel.Faces[(face, o)];

                        // A hidden face is removed from the cache instead of being triangulated,
                        // so the buffer pass below finds no entry for it.
                        if (face.IsActuallyVisible)
                        {
                            var triangulationResult = Geometric.FaceAlgorithms.Triangulate(
                                offsetFace.Boundary,
                                offsetFace.Openings.Values,
                                offsetFace.Face.Normal,
                                GeometricOrientation.POS);

                            // In this path the stored normal comes from the invalidated Face
                            // itself.
                            cache.TriangulationCache[offsetFace] = (triangulationResult.positions.Select(x => x.ToVector3()).ToList(),
                                triangulationResult.indices,
                                face.Normal.ToVector3());
                        }
                        else
                        {
                            cache.TriangulationCache.Remove(offsetFace);
                        }
                    }
                }
            }

            // Set vertex and index buffers
            var positions = mesh.Positions;
            // The existing collection instances are emptied and reused instead of being replaced
            // by new ones.
            var normals = mesh.Normals;
            var indices = mesh.Indices;
            positions.Clear();
            normals.Clear();
            indices.Clear();

            int indexStart = 0;
            // Buffers are rebuilt in the model's face order, and any visible face that has no
            // cache entry is skipped.
            foreach (var offsetFace in offsetModel.Faces.Values)
            {
                if (offsetFace.Face.IsActuallyVisible && cache.TriangulationCache.ContainsKey(offsetFace))
                {
                    var triangulationResult = cache.TriangulationCache[offsetFace];
                    positions.AddRange(triangulationResult.vertices);
                    // Face indices are local, so they are shifted by the vertex count so far: if
                    // the first face has 4 vertices, indexStart becomes 4 and the next face's
                    // local index 0 becomes 4.
                    indices.AddRange(triangulationResult.indices.Select(x => x + indexStart));
                    // Every vertex of the face gets the same normal, which gives flat shading.
                    for (int i = 0; i < triangulationResult.vertices.Count; i++) { normals.Add(triangulationResult.normal); }
                    indexStart = positions.Count;

                    // Add a quad for the reference position
                    foreach (var refPoint in offsetFace.AdditionalQuads)
                    {
                        // The quad's normal is the cross product of its edges 0→1 and 0→2, so the
                        // winding of the four points sets which way it faces.
                        var normal = Vector3D.CrossProduct(refPoint[1] - refPoint[0], refPoint[2] - refPoint[0]);
                        normal.Normalize();

                        for (int i = 0; i < 4; i++)
                        {
                            positions.Add(refPoint[i].ToVector3());
                            normals.Add(normal.ToVector3());
                        }
                        // Two triangles, 0-1-2 and 0-2-3, fan the quad: with indexStart 10 this
                        // adds 10,11,12 and 10,12,13.
                        indices.Add(indexStart + 0);
                        indices.Add(indexStart + 1);
                        indices.Add(indexStart + 2);

                        indices.Add(indexStart + 0);
                        indices.Add(indexStart + 2);
                        indices.Add(indexStart + 3);

                        indexStart = positions.Count;
                    }
                }
            }

            // Add Vertex and IndexBuffer
            try
            {
                // Setting null before assigning the same collection means each setter receives a
                // different value than the one it already held.
                mesh.Positions = null;
                mesh.Positions = positions;
                mesh.Normals = null;
                mesh.Normals = normals;
                mesh.Indices = null;
                mesh.Indices = indices;
            }
            catch (Exception)
            {
                // If assignment throws, the geometry is reset to empty collections, so it is never
                // left partly updated.
                positions.Clear();
                normals.Clear();
                indices.Clear();

                mesh.Positions = null;
                mesh.Positions = positions;
                mesh.Normals = null;
                mesh.Normals = normals;
                mesh.Indices = null;
                mesh.Indices = indices;
            }
        }

        /// <summary>
        /// Convert Face list to MeshGeometryModel and TransformationList
        /// </summary>
        /// <param name="faces">The face list</param>
        /// <returns>A mesh model</returns>
        private static LineGeometryModel3D FaceListToLineMesh(OffsetModel faces)
        {
            // Line geometry carries no normals, only positions and index pairs.
            var lineBuilder = new LineGeometry3D()
            {
                IsDynamic = true,
                Positions = new Vector3Collection(),
                Indices = new IntCollection()
            };

            UpdateMeshGeometry(faces, lineBuilder);

            // Alpha 0xFF makes the lines an opaque light grey.
            var model = new LineGeometryModel3D()
            {
                Geometry = lineBuilder,
                Transform = new TranslateTransform3D(0, 0, 0),
                DataContext = null,

                Color = Color.FromArgb(0xFF, 0xCC, 0xCC, 0xCC)
            };
            return model;
        }


        /// <summary>
        /// Update a Positions and Indiex Vector from a given face list
        /// </summary>
        /// <param name="offsetModel">The offset model</param>
        /// <param name="mesh">The offset model</param>
        private static void UpdateMeshGeometry(OffsetModel offsetModel, LineGeometry3D mesh)
        {

            // Get infos
            var positions = mesh.Positions;
            var indices = mesh.Indices;
            positions.Clear();
            indices.Clear();

            // idx counts the vertices added so far, which is also the index the next vertex will
            // get.
            int idx = 0;
            foreach (var offsetFace in offsetModel.Faces.Values)
            {
                if (offsetFace.Face.IsActuallyVisible)
                {
                    AddFace(offsetFace.Boundary, positions, indices, ref idx);
                    // AddFace adds two indices per point, so the index list stays even and each
                    // pair of consecutive additional points becomes one segment.
                    foreach (var additionalPoint in offsetFace.AdditionalEdges)
                    {
                        positions.Add(additionalPoint.ToVector3());
                        indices.Add(idx);
                        idx++;
                    }
                }
            }

            // Add Vertex and IndexBuffer
            try
            {
                // Same null-then-reassign sequence as in the mesh overload.
                mesh.Positions = null;
                mesh.Positions = positions;
                mesh.Indices = null;
                mesh.Indices = indices;
            }
            catch (Exception)
            {
                // On failure the line geometry is left empty rather than half set.
                positions.Clear();
                indices.Clear();
                mesh.Positions = null;
                mesh.Positions = positions;
                mesh.Indices = null;
                mesh.Indices = indices;
            }
        }

        /// <summary>
        /// For a loop of n points this adds n vertices and n index pairs (i, i+1), then points the
        /// last pair back to the start: a 3-point loop starting at idx 5 gives 5-6, 6-7, 7-5 and
        /// leaves idx at 8.
        /// </summary>
        private static void AddFace(List<Point3D> loop, Vector3Collection positions, IntCollection indices, ref int idx)
        {
            int start = idx;
            foreach (var item in loop)
            {
                positions.Add(item.ToVector3());
                indices.Add(idx);
                idx++;
                indices.Add(idx);
            }
            // Close Loop
            indices[indices.Count - 1] = start;
        }
    }
}
