/*
 * Splits every selected face that has holes, working on a clone of each face's geometry model
 * rather than on the model itself, then records the result for undo. Faces from the same model
 * share one clone, created on first use with its batch operation started. All batches end before
 * the undo items are built, and with more than one model the items are grouped into a single undo
 * entry.
 */
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model.Geometry;
using GeometryViewer.Util.UndoRedo;
using HelixToolkit.Wpf.SharpDX;
using SharpDX;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace GeometryViewer.View.Viewport
{
    /// <summary>
    /// Implements the FaceSplit operation
    /// </summary>
    public class SplitFaceOperation
    {
        private readonly CustomViewportVM parentVM;

        public ICommand SplitCommand { get; private set; }

        public SplitFaceOperation(CustomViewportVM parentVM)
        {
            this.parentVM = parentVM;
            this.SplitCommand = new SIMULTAN.Util.LCommand((x) => { this.Start(); });
        }

        public void Start()
        {
            Keyboard.Focus(parentVM.ViewportControl);

            // Only Face instances with at least one hole are taken; other selected geometry is
            // ignored, and when none qualify nothing is cloned or registered.
            var toSplit = parentVM.SelectionModel.SelectedGeometry
                .Where(x => x is Face && ((Face)x).Holes.Count > 0)            
                .Select(x => (Face)x)
                .ToList();

            Dictionary<GeometryModelData, GeometryModelData> startData = new Dictionary<GeometryModelData, GeometryModelData>();

            if (toSplit.Count > 0)
            {
                foreach (var face in toSplit)
                {
                    if (!startData.TryGetValue(face.ModelGeometry, out var data))
                    {
                        data = face.ModelGeometry.Clone();
                        startData.Add(face.ModelGeometry, data);
                        data.StartBatchOperation();
                    }


                    // The face is looked up by Id in the clone, because the selected face belongs
                    // to the original model; First throws if the clone has no face with that Id.
                    FaceAlgorithms.SplitFace(data.Faces.First(x => x.Id == face.Id));
                }

                startData.ForEach(x =>
                {
                    x.Value.EndBatchOperation();
                });

                // Each item pairs a modified clone with the Model of the original geometry it was
                // cloned from.
                var undoRedoItems = startData.Select(x => new ModelCompleteStateUndoItem(x.Value, x.Key.Model)).ToList<SIMULTAN.Util.UndoRedo.IUndoItem>();
                // One model gives one item registered directly; two or more are wrapped in a
                // GroupUndoItem and registered as one entry.
                if (undoRedoItems.Count > 1)
                {
                    var undoItem = new SIMULTAN.Util.UndoRedo.GroupUndoItem(undoRedoItems);
                    parentVM.ParentVM.UndoManager.Register(undoItem);
                }
                else parentVM.ParentVM.UndoManager.Register(undoRedoItems.First());
            }
        }
    }
}
