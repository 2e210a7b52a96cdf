/*
 * Deletes the selected viewport geometry in two stages and records both stages as one undoable
 * step. Start first removes each selected item whose model permits deletion, together with all
 * geometry that depends on it. It then searches for geometry that this removal left without users,
 * such as the edges and vertices of a deleted face, and removes that as well. For each model, both
 * stages run inside one batch operation and their undo items share one wrapper, with the orphan
 * removal kept as a separate group. A confirmation message then lets the user keep or delete the
 * orphans, and HandleUnreferencedGeometries either undoes that group or keeps it by editing each
 * wrapper's item list.
 */
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util.Communication;
using GeometryViewer.Util.UndoRedo;
using SIMULTAN.Util;
using SIMULTAN.Util.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// This class handles the logic when deleting parts of the model
    /// </summary>
    public class DeleteOperation
    {
        /// <summary>
        /// View model of the owning viewport; it supplies the viewport control for focus, the
        /// selection model and, through its parent, the undo manager.
        /// </summary>
        private CustomViewportVM parentVM;

        /// <summary>
        /// Command when deleting a selection object
        /// </summary>
        public System.Windows.Input.ICommand DeleteCommand { get; private set; }

        /// <summary>
        /// Create a new delete operation handler
        /// </summary>
        /// <param name="parentVM">The parent viewport view model</param>
        public DeleteOperation(CustomViewportVM parentVM)
        {
            this.parentVM = parentVM;

            // The command parameter is ignored; executing the command always runs Start.
            this.DeleteCommand = new LCommand(x => { this.Start(); });
        }

        /// <summary>
        /// Start the delete process
        /// </summary>
        public void Start()
        {
            //Give focus back to the viewport control
            System.Windows.Input.Keyboard.Focus(this.parentVM.ViewportControl);

            // deleteGeometry holds the selected items that may be deleted; checkGeometry starts
            // with the same items and later grows with holes and orphans whose own children must
            // be examined.
            List<BaseGeometry> deleteGeometry = new List<BaseGeometry>();
            List<BaseGeometry> checkGeometry = new List<BaseGeometry>();
            foreach (var geo in this.parentVM.SelectionModel.SelectedGeometry)
            {
                // Permission is read from each item's own model, so a selection spanning several
                // models can be partly deleted; items of models without the Deletion flag are
                // skipped without notice.
                if (geo.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.Deletion))
                {
                    deleteGeometry.Add(geo);
                    checkGeometry.Add(geo);
                } 
            }

            // The selection is cleared even when nothing is deletable, so the early return below
            // still leaves an empty selection.
            this.parentVM.SelectionModel.Clear();
            if (deleteGeometry.Count == 0) return;

            List<IUndoItem> undoItems = new List<IUndoItem>();

            // Pairs each model's orphan group with the batch wrapper that contains it, so the
            // later Keep or Delete choice can remove or restore the group inside that wrapper.
            List<(IUndoItem UndoItem, BatchOperationGroupUndoItem BatchOperationGroup)> unreferencedUndoItems
                = new List<(IUndoItem UndoItem, BatchOperationGroupUndoItem BatchOperationGroup)>();

            // Each model is handled separately, in its own batch operation and its own undo
            // wrapper.
            foreach (var model in deleteGeometry.Select(x => x.ModelGeometry).Distinct().ToList())
            {
                model.StartBatchOperation();

                List<IUndoItem> modelDeleteItem = new List<IUndoItem>();

                List<BaseGeometry> deleteGeometryFromModel = deleteGeometry.Where(x => x.ModelGeometry == model).ToList();

                HashSet<BaseGeometry> deleteGeometryFromModelLookup = new HashSet<BaseGeometry>(deleteGeometryFromModel);

                // The list is extended while it is being iterated, and the index loop also visits
                // the added items, so deletion cascades upward: a vertex takes its edges, an edge
                // takes the loops or polylines using it, a boundary loop takes its faces, and a
                // face takes its volumes. The lookup set keeps each item from being added twice.
                for (int i = 0; i < deleteGeometryFromModel.Count; i++)
                {
                    var baseGeo = deleteGeometryFromModel[i];
                    baseGeo.RemoveFromModel();

                    if (baseGeo is Vertex vert)
                    {
                        foreach (var edge in vert.Edges)
                        {
                            if (!deleteGeometryFromModelLookup.Contains(edge))
                            {
                                deleteGeometryFromModel.Add(edge);
                                deleteGeometryFromModelLookup.Add(edge);
                            }
                        }
                    }
                    else if (baseGeo is Edge edge)
                    {
                        // The parents of an edge's PEdges are the loops or polylines built from
                        // that edge.
                        foreach (var pedge in edge.PEdges)
                        {
                            if (!deleteGeometryFromModelLookup.Contains(pedge.Parent))
                            {
                                deleteGeometryFromModel.Add(pedge.Parent);
                                deleteGeometryFromModelLookup.Add(pedge.Parent);
                            }
                        }
                    }
                    else if (baseGeo is EdgeLoop eloop)
                    {
                        foreach (var face in eloop.Faces)
                        {
                            // A loop that bounds a face takes the face with it, while a loop that
                            // is only a hole of a surviving face is unlinked from that face with a
                            // recorded undo item, and the face stays.
                            if (face.Boundary == eloop)
                            {
                                if (!deleteGeometryFromModelLookup.Contains(face))
                                {
                                    deleteGeometryFromModel.Add(face);
                                    deleteGeometryFromModelLookup.Add(face);
                                }
                            }
                            else
                            {
                                if (!deleteGeometryFromModelLookup.Contains(face))
                                {
                                    modelDeleteItem.Add(new HoleRemoveUndoItem(face, eloop));
                                    face.Holes.Remove(eloop);
                                }
                            }
                        }
                    }
                    else if (baseGeo is Face face)
                    {
                        // Volumes that hold the face through a PFace are deleted with it.
                        foreach (var PFace in face.PFaces)
                        {
                            if (!deleteGeometryFromModelLookup.Contains(PFace.Volume))
                            {
                                deleteGeometryFromModel.Add(PFace.Volume);
                                deleteGeometryFromModelLookup.Add(PFace.Volume);
                            }
                        }

                        // Going downward, a face's boundary loop or hole is deleted only when
                        // every face using it is already in the delete set; for example, a loop
                        // shared by two faces survives if only one of them is deleted.
                        if (!deleteGeometryFromModelLookup.Contains(face.Boundary))
                        {
                            if (!face.Boundary.Faces.Any(hf => !deleteGeometryFromModelLookup.Contains(hf)))
                            {
                                deleteGeometryFromModel.Add(face.Boundary);
                                deleteGeometryFromModelLookup.Add(face.Boundary);
                            }
                        }

                        foreach (var hole in face.Holes)
                        {
                            if (!hole.Faces.Any(hf => !deleteGeometryFromModelLookup.Contains(hf)) && !deleteGeometryFromModelLookup.Contains(hole))
                            {
                                deleteGeometryFromModel.Add(hole);
                                deleteGeometryFromModelLookup.Add(hole);
                                // Deleted holes are also queued for the orphan search so that
                                // their edges can be examined.
                                checkGeometry.Add(hole);
                            }
                        }
                    }
                }

                // One undo item covers all geometry removed by the cascade for this model.
                modelDeleteItem.Add(new GeometryRemoveUndoItem(deleteGeometryFromModel, model));


                // Geo references attached to a removed vertex are removed with it, each through
                // its own undo item.
                foreach (var geoRef in model.GeoReferences.Where(x => deleteGeometryFromModel.Contains(x.Vertex)).ToList())
                {
                    modelDeleteItem.Add(CollectionUndoItem.Remove(model.GeoReferences, geoRef));
                }


                // Orphan search: starting from the selected items and the deleted holes, it finds
                // children that no longer have a user outside the delete set and collects them in
                // unreferencedDelete, and it collects hole unlinks in unreferencedUndoItem. Found
                // items are appended to checkGeometry so the search continues downward; for
                // example, a deleted face leads to its boundary loop, then to edges used by no
                // surviving loop or polyline, then to vertices whose every edge is gone.
                List<BaseGeometry> unreferencedDelete = new List<BaseGeometry>();
                List<IUndoItem> unreferencedUndoItem = new List<IUndoItem>();
                for (int i = 0; i < checkGeometry.Count; i++)
                {
                    var baseGeo = checkGeometry[i];
                    // checkGeometry is shared across models, so items of other models are skipped
                    // here and handled in their own iteration.
                    if (baseGeo.ModelGeometry != model)
                        continue;
                    baseGeo.RemoveFromModel();

                    if (baseGeo is Edge edge)
                    {
                        foreach (var vertex in edge.Vertices)
                        {
                            // A vertex counts as orphaned only when all of its edges are in the
                            // delete set.
                            if (!deleteGeometryFromModelLookup.Contains(vertex) && !vertex.Edges.Any(x => !deleteGeometryFromModelLookup.Contains(x)))
                            {
                                checkGeometry.Add(vertex);
                                deleteGeometryFromModelLookup.Add(vertex);
                                unreferencedDelete.Add(vertex);
                            }
                        }
                    }
                    else if (baseGeo is Polyline line)
                    {
                        foreach (var pedge in line.Edges)
                        {
                            if (!deleteGeometryFromModelLookup.Contains(pedge.Edge) && !pedge.Edge.PEdges.Any(x => !deleteGeometryFromModelLookup.Contains(x.Parent)))
                            {
                                checkGeometry.Add(pedge.Edge);
                                deleteGeometryFromModelLookup.Add(pedge.Edge);
                                unreferencedDelete.Add(pedge.Edge);
                            }
                        }
                    }
                    else if (baseGeo is EdgeLoop eloop)
                    {
                        // An orphaned loop that still serves as a hole of some face is unlinked
                        // from that face, and the undo item goes into the orphan group.
                        foreach (var face in eloop.Faces.Where(x => x.Boundary != eloop))
                        {
                            face.Holes.Remove(eloop);
                            unreferencedUndoItem.Add(new HoleRemoveUndoItem(face, eloop));
                        }

                        foreach (var pedge in eloop.Edges)
                        {
                            if (!deleteGeometryFromModelLookup.Contains(pedge.Edge) && !pedge.Edge.PEdges.Any(x => !deleteGeometryFromModelLookup.Contains(x.Parent)))
                            {
                                checkGeometry.Add(pedge.Edge);
                                deleteGeometryFromModelLookup.Add(pedge.Edge);
                                unreferencedDelete.Add(pedge.Edge);
                            }
                        }
                    }
                    else if (baseGeo is Face face)
                    {
                        // The boundary of a checked face is treated as orphaned and queued here
                        // without checking whether other faces still use it.
                        if (!deleteGeometryFromModelLookup.Contains(face.Boundary))
                        {
                            deleteGeometryFromModelLookup.Add(face.Boundary);
                            unreferencedDelete.Add(face.Boundary);
                        }

                        checkGeometry.Add(face.Boundary);

                        foreach (var hole in face.Holes)
                        {
                            // A hole counts as orphaned when every face using it is in the delete
                            // set; the hole and those faces are queued for checking.
                            if (!hole.Faces.Any(x => !deleteGeometryFromModelLookup.Contains(x)))
                            {
                                if (!deleteGeometryFromModelLookup.Contains(hole))
                                {
                                    deleteGeometryFromModelLookup.Add(hole);
                                    unreferencedDelete.Add(hole);
                                }
                                
                                checkGeometry.Add(hole);

                                foreach (var eface in hole.Faces)
                                {
                                    if (!deleteGeometryFromModelLookup.Contains(eface))
                                    {
                                        deleteGeometryFromModelLookup.Add(eface);
                                        unreferencedDelete.Add(eface);
                                    }
                                    checkGeometry.Add(eface);
                                    
                                }
                            }
                        }
                    }
                    else if (baseGeo is Volume volume)
                    {
                        foreach (var pface in volume.Faces)
                        {
                            // A face of a deleted volume counts as orphaned when every volume
                            // using it is in the delete set.
                            if (!deleteGeometryFromModelLookup.Contains(pface.Face) && !pface.Face.PFaces.Any(x => !deleteGeometryFromModelLookup.Contains(x.Volume)))
                            {
                                checkGeometry.Add(pface.Face);
                                deleteGeometryFromModelLookup.Add(pface.Face);
                                unreferencedDelete.Add(pface.Face);
                            }
                        }
                    }
                }

                // The batch is closed only after the orphan search, so both stages for this model
                // fall within the same batch.
                model.EndBatchOperation();


                // The orphan hole unlinks, the orphan geometry removal and the removal of geo
                // references on orphaned vertices form one group, so HandleUnreferencedGeometries
                // can undo or restore them as a unit.
                GroupUndoItem unreferencedGroupItem = new GroupUndoItem();
                unreferencedGroupItem.Items.AddRange(unreferencedUndoItem);

                unreferencedGroupItem.Items.Add(new GeometryRemoveUndoItem(unreferencedDelete, model));

                foreach (var geoRef in model.GeoReferences.Where(x => unreferencedDelete.Contains(x.Vertex)).ToList())
                {
                    unreferencedGroupItem.Items.Add(CollectionUndoItem.Remove(model.GeoReferences, geoRef));
                }

                modelDeleteItem.Add(unreferencedGroupItem);

                // The wrapper holds the cascade items followed by the orphan group, and its item
                // list is edited later according to the user's choice.
                BatchOperationGroupUndoItem unreferencedUndoWrapper = new BatchOperationGroupUndoItem(model, modelDeleteItem);

                undoItems.Add(unreferencedUndoWrapper);
                unreferencedUndoItems.Add((unreferencedGroupItem, unreferencedUndoWrapper));
            }

            // The list has one entry per processed model, so the question is asked after every
            // delete that reaches this point.
            if (unreferencedUndoItems.Count > 0)
            {
                var msg = CommunicationProvider.Instance.ShowMessage("Delete successful. Delete unreferenzed geometries?", MessageType.Confirmation, new List<CommunicationAction>()
                {
                    new CommunicationAction("Keep", () => this.HandleUnreferencedGeometries(unreferencedUndoItems, false), false),
                    new CommunicationAction("Delete", () => this.HandleUnreferencedGeometries(unreferencedUndoItems, true), true)
                });

                // The message is recorded in the undo step alongside the per-model wrappers.
                undoItems.Add(new CommunicationUndoItem(msg));
            }

            // All wrappers and the message together form a single undo step.
            this.parentVM.ParentVM.UndoManager.Register(new GroupUndoItem(undoItems));
        }

        /// <summary>
        /// Applies the user's answer to the orphan question: delete keeps or restores the orphan
        /// removal, and keep undoes it.
        /// </summary>
        private void HandleUnreferencedGeometries(List<(IUndoItem UndoItem, BatchOperationGroupUndoItem BatchOperationGroup)> unreferencedUndoItems, Boolean delete)
        {
            //Default actions are marked as delete
            if (delete)
            {
                foreach (var undoItem in unreferencedUndoItems)
                {
                    undoItem.BatchOperationGroup.Model.StartBatchOperation();
                    // The orphaned geometry and the hole links are already removed and the group
                    // is already in the wrapper, so it is only redone and added when missing.
                    if (!undoItem.BatchOperationGroup.Items.Contains(undoItem.UndoItem))
                    {
                        undoItem.UndoItem.Redo();
                        undoItem.BatchOperationGroup.Items.Add(undoItem.UndoItem);
                    }
                    undoItem.BatchOperationGroup.Model.EndBatchOperation();
                }
            }
            else
            {
                foreach (var undoItem in unreferencedUndoItems)
                {
                    // Keep: the orphan group is undone, which restores the orphans and hole links,
                    // and it is dropped from the wrapper so that later undo or redo of the delete
                    // no longer touches them.
                    undoItem.BatchOperationGroup.Model.StartBatchOperation();
                    undoItem.UndoItem.Undo();
                    undoItem.BatchOperationGroup.Items.Remove(undoItem.UndoItem);
                    undoItem.BatchOperationGroup.Model.EndBatchOperation();
                }
            }
        }
    }
}
