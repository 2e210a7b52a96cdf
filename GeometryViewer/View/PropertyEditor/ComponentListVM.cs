/*
 * Backs the property editor's component list for the selected faces or volumes. It gathers each
 * geometry's Internal and Volume components from the parent's component manager, decides whether
 * they agree, and offers commands that assign or remove components through undo items. The
 * constructor takes a snapshot of the selection and calls UpdateComponentList, which fills
 * GeometryAndComponents and calls UpdateHasSameValue to set IsEmpty, HasSameValue and
 * ComponentCanBeAssigned before Components is rebuilt from those flags. An AssociationChanged
 * handler repeats this when a selected face or volume is affected, and Dispose detaches both event
 * handlers.
 */
using GeometryViewer.Model.Geometry;
using GeometryViewer.View.PropertyEditor.Editors;
using ParameterStructure.Component;
using ParameterStructure.Components;
using SimComponent = ParameterStructure.Component.Component;
using ParameterStructure.Instances;
using SIMULTAN.DataExchange;
using SIMULTAN.UI;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace GeometryViewer.View.PropertyEditor
{
    public class ComponentListVM : ServiceProviderVM
    {
        /// <summary>
        /// Source of the selection, component manager, undo manager and main window used
        /// throughout.
        /// </summary>
        private MainWindowVM parentVM;

        public ObservableCollection<ComponentListComponentVM> Components { get; set; }
        public bool IsEmpty { get; set; }
        public bool ComponentCanBeAssigned { get; set; }


        public bool HasSameValue { get; set; }
        /// <summary>
        /// Maps each mapped face or volume to its Internal and Volume components;
        /// UpdateComponentList rebuilds it and UpdateHasSameValue reads it.
        /// </summary>
        private Dictionary<BaseGeometry, List<SimComponent>> GeometryAndComponents { get; set; }

        public ICommand AssociateComponentCommand { get; private set; }
        public ICommand DisAssociateComponentCommand { get; private set; }

        /// <summary>
        /// Current selection of geometry items
        /// </summary>
        public List<BaseGeometry> SelectedGeometry { get; private set; }


        public ComponentListVM(MainWindowVM parentVM, IServicesProvider serviceProvider) : base(serviceProvider)
        {
            // Snapshot of the parent's selection with nulls dropped; later selection changes do
            // not update it, and the commands and the Face/Volume checks in UpdateComponentList
            // use this list.
            this.SelectedGeometry = parentVM.SelectionModel.SelectedGeometry.Where(x => x != null).Select(x => x).ToList();
            this.Components = new ObservableCollection<ComponentListComponentVM>();


            this.parentVM = parentVM;
            this.GeometryAndComponents = new Dictionary<BaseGeometry, List<SimComponent>>();

            // parentVM, GeometryAndComponents and Components must all exist before this call,
            // because it reads the component manager, clears the map and clears the list.
            this.UpdateComponentList(this.SelectedGeometry);
            this.UpdateHasSameValue();

            this.parentVM.ComponentManager.AssociationChanged += this.ComponentManager_AssociationChanged;
            this.Components.CollectionChanged += Components_CollectionChanged;

            this.AssociateComponentCommand = new LCommand((x) => { this.OnAssocComponent(); });
            this.DisAssociateComponentCommand = new LCommand((x) => { this.OnDisAsocComponent(); });
        }

        /// <summary>
        /// IsEmpty and HasSameValue are plain auto-properties that raise nothing themselves, so
        /// every change to Components re-announces them for the bindings.
        /// </summary>
        private void Components_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.NotifyPropertyChanged(nameof(HasSameValue));
            this.NotifyPropertyChanged(nameof(IsEmpty));
        }

        private void ComponentManager_AssociationChanged(object sender, IEnumerable<BaseGeometry> affected_geometry)
        {
            // Reads the parent's live selection rather than the snapshot, keeping only faces and
            // volumes; the list is rebuilt only if one of these is among the geometry the
            // association change touched.
            var selected = this.parentVM.SelectionModel.SelectedGeometry.Where(x => x is Face || x is Volume).ToList();
            if (selected.Intersect(affected_geometry).Any())
            {
                this.UpdateComponentList(selected);
            }
        }

        /// <summary>
        /// Updates the list of shown components
        /// </summary>
        /// <param name="selectedGeometries">The currently selected geometries</param>
        private void UpdateComponentList(List<BaseGeometry> selectedGeometries)
        {
            this.GeometryAndComponents.Clear();
            // When any volume is selected only the volumes are mapped and faces are ignored;
            // otherwise only faces are mapped.
            if (selectedGeometries.Any(geo => geo is Volume))
            {
                foreach (var geo in selectedGeometries.Where(geo => geo is Volume))
                {
                    GeometryAndComponents.Add(geo, parentVM.ComponentManager.GetComponents(geo).Where(c =>  c.InstanceType == SimInstanceType.Internal || c.InstanceType == SimInstanceType.Volume).ToList());
                }
            }
            else
            {
                foreach (var geo in selectedGeometries.Where(geo => geo is Face))
                {
                    GeometryAndComponents.Add(geo, parentVM.ComponentManager.GetComponents(geo).Where(c =>  c.InstanceType == SimInstanceType.Internal || c.InstanceType == SimInstanceType.Volume).ToList());
                }
            }
            this.UpdateHasSameValue();

            Components.Clear();
            // Rows appear only when the flags say the geometries agree. If all are faces, there is
            // one row with the first component of the first non-empty list, paired with the map's
            // first key. If all are volumes, there is one row per component per volume: V1 with
            // [C1, C2] and V2 with [C1, C3] gives four rows. A mixed face and volume snapshot
            // matches neither branch and leaves the list empty.
            if (!IsEmpty && HasSameValue)
            {
                if (this.SelectedGeometry.All(geo => geo is Face))
                    Components.Add(new ComponentListComponentVM(GeometryAndComponents.Where(r => r.Value.Count > 0).
                     FirstOrDefault().Value.FirstOrDefault(),GeometryAndComponents.FirstOrDefault().Key, this.parentVM));
                if (this.SelectedGeometry.All(geo => geo is Volume))
                {
                    foreach (var geo in GeometryAndComponents.Keys)
                    {
                        foreach (var t in GeometryAndComponents.Where(gac => gac.Key == geo).FirstOrDefault().Value)
                        {
                            Components.Add(new ComponentListComponentVM(t, geo, this.parentVM));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Three checks run in turn, so a later match overrides an earlier one. If all lists are
        /// empty, both flags become true. If some list is non-empty and the counts differ, both
        /// become false. If all lists are non-empty with equal counts, only the first components
        /// are compared.
        /// </summary>
        private void UpdateHasSameValue()
        {
            if (GeometryAndComponents.All(n => n.Value.Count == 0))
            {
                IsEmpty = true;
                HasSameValue = true;
            }
            if (GeometryAndComponents.Any(n => n.Value.Count > 0) &&
                !GeometryAndComponents.All(n => n.Value.Count == GeometryAndComponents.FirstOrDefault().Value.Count))
            {
                IsEmpty = false;
                HasSameValue = false;
            }

            if (GeometryAndComponents.All(n => n.Value.Count > 0) &&
                    GeometryAndComponents.All(n => n.Value.Count == GeometryAndComponents.FirstOrDefault().Value.Count))
            {
                // Only index 0 is compared, so [C1, C2] and [C1, C3] count as the same value.
                if (GeometryAndComponents.All(x => x.Value[0] == GeometryAndComponents.First().Value[0]))
                {
                    HasSameValue = true;
                    IsEmpty = false;
                }
                else
                {
                    HasSameValue = false;
                    IsEmpty = false;
                }
            }
            // Checks the map, so a volume counts only if UpdateComponentList mapped it; with a
            // volume mapped and more than one geometry in the snapshot, assignment is disabled.
            if(this.GeometryAndComponents.Any(c => c.Key is Volume) && SelectedGeometry.ToList().Count > 1)
            {
                ComponentCanBeAssigned = false;
            }
            else
            {
                ComponentCanBeAssigned = true;
            }
            NotifyPropertyChanged("IsEmpty");
        }

        private void OnDisAsocComponent()
        {
            // Pairs every geometry in the snapshot, without face or volume filtering, with its
            // Internal and Volume components, and passes the pairs to a ComponentUnassignUndoItem
            // that is registered with the undo manager.
            Dictionary<BaseGeometry, List<SimComponent>> geoCompPairs = new Dictionary<BaseGeometry, List<SimComponent>>();
            foreach (var geo in this.SelectedGeometry)
            {
                geoCompPairs.Add(geo, parentVM.ComponentManager.GetComponents(geo).Where(c =>  c.InstanceType == SimInstanceType.Internal || 
                c.InstanceType == SimInstanceType.Volume).ToList());
            }
            var unassigncommand = new ComponentUnassignUndoItem(geoCompPairs, parentVM.ComponentManager);
            parentVM.UndoManager.Register(unassigncommand);
        }


        private void OnAssocComponent()
        {
            // The checks below need a first element.
            if (SelectedGeometry.Count <= 0)
                return;

            List<IFilter<SimComponent>> filter = null;
            // Candidate for preselection: the first component of any type on the first geometry.
            // It is kept only if every selected geometry has exactly one Internal or Volume
            // component and that component is this one. Two faces that both hold only C keep C,
            // but a face holding C and D clears it.
            SimComponent currentComponent = this.parentVM.ComponentManager.GetComponents(this.SelectedGeometry.First()).FirstOrDefault();
            if (currentComponent != null &&
                 this.SelectedGeometry.Any(x =>
                 {
                     var comps = this.parentVM.ComponentManager.GetComponents(x).Where(y => (y.InstanceType == SimInstanceType.Internal || y.InstanceType == SimInstanceType.Volume));
                     return comps.Count() != 1 || comps.First() != currentComponent;
                 }))
            {
                //Not all geometry have the same single component assiciated!
                currentComponent = null;
            }

            // Faces are offered only Internal components. Volumes are offered Volume components,
            // further filtered by a ComponentNotAssociatedFilter built from currentComponent,
            // which may be null. A mixed selection returns without opening any dialog.
            if (this.SelectedGeometry.All(x => x is Face))
            {
                filter = new List<IFilter<SimComponent>>()
                {
                new InstanceTypeFilter(SimInstanceType.Internal)
                };
            }
            else if (this.SelectedGeometry.All(x => x is Volume))
            {
                filter = new List<IFilter<SimComponent>>()
                {
                new InstanceTypeFilter(SimInstanceType.Volume),
                new ComponentNotAssociatedFilter(currentComponent)
                };
            }
            else { return; } 
            // In every case, only components with write access are offered.
            filter.Add(new HasAccessFilter(ComponentAccessType.Write));

            // If no selection service is registered, or the dialog returns null, nothing is
            // assigned.
            var comp = this.ServiceProvider.GetService<IComponentSelectionService>()?.
                SelectComponent(filter, currentComponent, this.parentVM.MainWindow);
            if (comp != null)
            {
                // Each selected geometry's current Internal and Volume components are passed,
                // together with the chosen component, to the assign undo item.
                Dictionary<BaseGeometry, List<SimComponent>> geoCompPairs = new Dictionary<BaseGeometry, List<SimComponent>>();
                foreach (var geo in this.SelectedGeometry)
                {
                    geoCompPairs.Add(geo, parentVM.ComponentManager.GetComponents(geo).Where(c =>  c.InstanceType == SimInstanceType.Internal || c.InstanceType == SimInstanceType.Volume).ToList());
                }

                var assigncommand = new ComponentAssignUndoItem(this.SelectedGeometry, comp, geoCompPairs, parentVM.ComponentManager);

                parentVM.UndoManager.Register(assigncommand);
                // Focus main window, bring it to the front and give it input control
                parentVM.MainWindow.Focus();
                parentVM.MainWindow.BringIntoView();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                // The IsDisposed guard means the handlers are removed once; dropping the manager
                // subscription stops its event from keeping this view model reachable and calling
                // into it.
                this.parentVM.ComponentManager.AssociationChanged -= ComponentManager_AssociationChanged;
                this.Components.CollectionChanged -= Components_CollectionChanged;
            }

            base.Dispose(disposing);
        }
    }
}
