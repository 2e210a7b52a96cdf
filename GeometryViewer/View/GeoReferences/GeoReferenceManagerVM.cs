/*
 * Keeps a list of view models for the geo references of every model loaded in the main window, and
 * checks whether those references agree with each other. Subscriptions follow the data down three
 * levels: the model collection, each model's Replaced event, and each geometry's GeoReferences
 * collection. Adding, removing or replacing a model rebuilds the whole list. Changes inside a
 * GeoReferences collection patch the list item by item and drop selected entries that are gone.
 * Every change, including vertex and reference point edits reported by GeoReferenceVM, ends in
 * EvaluateConsistency, which restarts a timer so that validation runs once after the changes
 * settle.
 */
using GeometryViewer.Algorithms.Geometric;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.View.Controls;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.Localize;
using SIMULTAN.Util.UndoRedo;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media.Media3D;
using static SIMULTAN.Lang;

namespace GeometryViewer.View.GeoReferences
{
    public class GeoReferenceManagerVM : BaseToolWidgetVM
    {
        /// <summary>
        /// Supplies the Models, SelectionModel, UndoManager, MainWindow and ViewportVM that this
        /// class reads and drives.
        /// </summary>
        private GeometryViewer.View.MainWindowVM parentVM;

        private ObservableCollection<GeoReferenceVM> references;
        public ObservableCollection<GeoReferenceVM> References
        {
            get => this.references;
            private set
            {
                // The list is sometimes replaced as a whole rather than edited in place, so the
                // setter raises the change notification for bindings.
                this.references = value;
                this.NotifyPropertyChanged(nameof(References));
            }
        }

        public System.Windows.Input.ICommand DeleteCommand { get; private set; }

        public System.Windows.Input.ICommand SelectCommand { get; private set; }

        /// <summary>
        /// Filled by the widget from the list view selection, and read by OnDelete and OnSelect.
        /// </summary>
        public ObservableCollection<GeoReferenceVM> SelectedObjects { get; private set; }

        public GeoReferenceManagerVM(GeometryViewer.View.MainWindowVM parentVM) : base("GeoReferenceManager", parentVM.ServiceProvider)
        {
            this.SelectedObjects = new ObservableCollection<GeoReferenceVM>();

            this.DeleteCommand = new LCommand(o => this.OnDelete());
            this.SelectCommand = new LCommand(o => this.OnSelect());

            this.parentVM = parentVM;

            this.Title = GEO_GEOREF_TITLE;

            // Flattens the references of all models into one list, in model order.
            this.References = new ObservableCollection<GeoReferenceVM>(
                this.parentVM.Models.SelectMany(m =>
                    m.Geometry.GeoReferences.Select(gr => new GeoReferenceVM(gr, this))));

            // Each existing model is hooked at two levels: its Replaced event, and its current
            // geometry's GeoReferences collection (passing null as the old side means nothing is
            // unhooked).
            this.parentVM.Models.ForEach(x =>
            {
                x.Replaced += GeometryModel_Replaced;
                ReplaceGeometryModel(null, x.Geometry);
            });
            this.parentVM.Models.CollectionChanged += Models_CollectionChanged;

            // The timer is used as a restartable delay: EvaluateConsistency restarts it, and its
            // first tick runs the check and stops it.
            this.recalcTimer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(550),
            };
            this.recalcTimer.Tick += RecalcTimer_Tick;

            // Runs the check directly rather than through the timer, so ConsistencyText is correct
            // as soon as the widget opens.
            this.EvaluateConsistencyInternal();
        }

        /// <summary>
        /// Only Add and Remove are handled; Reset, Replace or Move on the model collection throw
        /// NotSupportedException.
        /// </summary>
        private void Models_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        foreach (GeometryModel item in e.NewItems)
                        {
                            item.Replaced += GeometryModel_Replaced;
                            this.ReplaceGeometryModel(null, item.Geometry);
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        foreach (GeometryModel item in e.OldItems)
                        {
                            item.Replaced -= GeometryModel_Replaced;
                            ReplaceGeometryModel(item.Geometry, null);
                        }
                    }
                    break;

                default:
                    throw new NotSupportedException("Operation not supported");
            }

            this.References = new ObservableCollection<GeoReferenceVM>(
                this.parentVM.Models.SelectMany(m =>
                    m.Geometry.GeoReferences.Select(gr => new GeoReferenceVM(gr, this))));
            this.EvaluateConsistency();
        }

        /// <summary>
        /// Moves the GeoReferences subscription from the old geometry to the new one before the
        /// list is rebuilt from the current models.
        /// </summary>
        private void GeometryModel_Replaced(object sender, GeometryModelReplacedEventArgs e)
        {
            ReplaceGeometryModel(e.OldGeometry, e.NewGeometry);

            this.References = new ObservableCollection<GeoReferenceVM>(
                this.parentVM.Models.SelectMany(m =>
                    m.Geometry.GeoReferences.Select(gr => new GeoReferenceVM(gr, this))));
            this.EvaluateConsistency();
        }

        private void ReplaceGeometryModel(GeometryModelData oldModel, GeometryModelData newModel)
        {
            // Remove from old model
            if (oldModel != null) oldModel.GeoReferences.CollectionChanged -= GeoReferences_CollectionChanged;

            // Add to new model
            if (newModel != null) newModel.GeoReferences.CollectionChanged += GeoReferences_CollectionChanged;
        }

        private System.Windows.Threading.DispatcherTimer recalcTimer;

        private void RecalcTimer_Tick(object sender, EventArgs e)
        {
            this.EvaluateConsistencyInternal();
            this.recalcTimer.Stop();
        }

        /// <summary>
        /// Removed references are matched by identity against each view model's Reference.
        /// Afterwards the selection is pruned of entries no longer in References; after RemoveAt,
        /// i-- keeps the same index for the next item. For a selection [a, b] where a is gone,
        /// RemoveAt(0) runs, i returns to 0, and b is checked next.
        /// </summary>
        private void GeoReferences_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems)
                {
                    this.References.RemoveWhere(x => x.Reference == item);
                }
            }

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    this.References.Add(new GeoReferenceVM((GeoReference)item, this));
                }
            }

            for (int i = 0; i < this.SelectedObjects.Count; i++)
            {
                if (!this.References.Contains(this.SelectedObjects[i]))
                {
                    this.SelectedObjects.RemoveAt(i);
                    i--;
                }
            }
            this.EvaluateConsistency();
        }

        /// <summary>
        /// Null means the last check passed; otherwise it holds the text shown inside the failure
        /// message.
        /// </summary>
        private string consistencyError = null;
        public string ConsistencyText
        {
            get
            {
                if (this.consistencyError == null)
                    return string.Format(LocalizationProvider.Instance.UICulture, GEO_REF_CONSISTENCY_TEXT);
                else
                    return string.Format(GEO_REF_CONSISTENTCY_FAILED, this.consistencyError);
            }
        }

        /// <summary>
        /// A null argument is ignored. The dialog is prefilled with X as longitude, Y as latitude
        /// and Z as height. Only an OK result (ShowWindowDialog returns a nullable bool) registers
        /// a PropertyUndoItem that sets ReferencePoint in that same order.
        /// </summary>
        public void StartEdit(GeoReferenceVM geoRef)
        {
            if (geoRef != null)
            {
                var setRefVM = new SetGeoReferenceDialogVM(geoRef.Reference.ReferencePoint.X, geoRef.Reference.ReferencePoint.Y, geoRef.Reference.ReferencePoint.Z, this.ServiceProvider);
                var dialog = new SetGeoReferenceDialog(setRefVM) { Owner = this.parentVM.MainWindow };
                var result = dialog.ShowWindowDialog();
                if (result == true)
                {
                    var undoOperation = new PropertyUndoItem(geoRef.Reference, nameof(GeoReference.ReferencePoint), new Point3D(setRefVM.Longitude, setRefVM.Latitude, setRefVM.Height));
                    this.parentVM.UndoManager.Register(undoOperation);
                }
            }
        }

        /// <summary>
        /// Works on a copy of the selection, because GeoReferences_CollectionChanged can shrink
        /// SelectedObjects while references are removed. Each reference is removed from its own
        /// geometry's collection, and all removals go into one GroupUndoItem that is registered
        /// once. An empty selection registers nothing.
        /// </summary>
        private void OnDelete()
        {
            var toDelete = this.SelectedObjects.ToList();
            if (toDelete.Count > 0)
            {
                GroupUndoItem undoOperation = new GroupUndoItem();
                foreach (var item in toDelete)
                {
                    undoOperation.Items.Add(CollectionUndoItem.Remove(item.Reference.Vertex.ModelGeometry.GeoReferences, item.Reference));
                }
                this.parentVM.UndoManager.Register(undoOperation);
            }
        }

        /// <summary>
        /// Replaces the main selection with the vertices of the selected references, then zooms to
        /// the selection even when nothing was selected.
        /// </summary>
        private void OnSelect()
        {
            var toSelect = this.SelectedObjects.ToList();
            this.parentVM.SelectionModel.Clear();
            if (toSelect.Count > 0)
            {
                toSelect.ForEach(x => this.parentVM.SelectionModel.Select(x.Reference.Vertex, false));
            }

            this.parentVM.ViewportVM.OnZoomSelected();
        }

        /// <summary>
        /// Stopping and starting the timer restarts the 550 ms wait. For example, changes at 0, 300
        /// and 500 ms lead to a single check at about 1050 ms.
        /// </summary>
        public void EvaluateConsistency()
        {
            this.recalcTimer.Stop();
            this.recalcTimer.Start();
        }

        /// <summary>
        /// Pairs each reference's vertex position with its reference point across all models and
        /// lets ValidateGeoReferences decide. An exception's message becomes the error text.
        /// </summary>
        private void EvaluateConsistencyInternal()
        {
            try
            {
                var refPoints = this.parentVM.Models.SelectMany(x => x.Geometry.GeoReferences).Select(x => new GeometryViewer.Algorithms.Geometric.GeoReferenceAlgorithms.GeoRefPoint(x.Vertex.Position, x.ReferencePoint)).ToList();
                bool isConsistent = GeoReferenceAlgorithms.ValidateGeoReferences(refPoints);

                if (isConsistent)
                    this.consistencyError = null;
                else
                    this.consistencyError = GEO_GEOREF_INCONSISTENT;

                this.NotifyPropertyChanged(nameof(this.ConsistencyText));
            }
            catch (Exception ex)
            {
                this.consistencyError = ex.Message;
            }
        }
    }
}
