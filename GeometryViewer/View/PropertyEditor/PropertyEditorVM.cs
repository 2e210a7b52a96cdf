using GeometryViewer.Model.Geometry;
using GeometryViewer.View.Controls;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace GeometryViewer.View.PropertyEditor
{
    /// <summary>
    /// View model of the property editor pane of the GeometryViewer. Shows the properties of the selected geometry
    /// (one group per kind of geometry) and the components associated with it.
    /// </summary>
    public class PropertyEditorVM : BaseToolWidgetVM
    {
        private MainWindowVM parentVM;

        /// <summary>
        /// The property groups of the selected geometry
        /// </summary>
        public IReadOnlyCollection<PropertyItemsGroup> Items
        {
            get { return this.items; }
            private set
            {
                if (this.items != null)
                    this.items.ForEach(x => x.Dispose());
                this.items = value;
                this.NotifyPropertyChanged(nameof(Items));
            }
        }
        private IReadOnlyCollection<PropertyItemsGroup> items = null;

        /// <summary>
        /// The components associated with the selected geometry
        /// </summary>
        public ComponentListVM ComponentList
        {
            get { return this.componentList; }
            private set
            {
                this.componentList?.Dispose();
                this.componentList = value;
                this.NotifyPropertyChanged(nameof(ComponentList));
            }
        }
        private ComponentListVM componentList = null;

        /// <summary>
        /// Creates the property editor
        /// </summary>
        /// <param name="parentVM">The view model of the main window</param>
        public PropertyEditorVM(MainWindowVM parentVM, IServicesProvider serviceProvider) : base("PropertyEditor", serviceProvider)
        {
            this.parentVM = parentVM;
            this.Title = SIMULTAN.Lang.CM_TITLE_PROPERTYEDITOR;

            this.parentVM.PropertyChanged += this.ParentVM_PropertyChanged;
        }

        /// <summary>
        /// The main window creates its selection model after the property editor. The editor attaches to it as soon
        /// as the main window reports a property change with the selection model present.
        /// </summary>
        private void ParentVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.selectionModel == null && this.parentVM.SelectionModel != null)
            {
                this.selectionModel = this.parentVM.SelectionModel;
                this.selectionModel.SelectionChanged += this.SelectionModel_SelectionChanged;
                this.Update();
            }
        }
        private GeometrySelectionModel selectionModel = null;

        private void SelectionModel_SelectionChanged(object sender, GeometrySelectionModel.SelectionChangedEventArgs e)
        {
            this.Update();
        }

        private void Update()
        {
            var selected = this.selectionModel.SelectedGeometry.Where(x => x != null).ToList();

            if (selected.Count == 0)
            {
                this.Items = null;
            }
            else
            {
                var groups = new List<PropertyItemsGroup>();
                foreach (var group in selected.GroupBy(x => x.GetType()))
                {
                    var first = group.First();
                    string title = string.Format("{0} ({1})", GeometryTypeName(first), group.Count());
                    groups.Add(new PropertyItemsGroup(title, "geometrygroup", group.Select(x => this.PropertyVMFromGeometry(x))));
                }
                this.Items = groups;
            }

            this.ComponentList = new ComponentListVM(this.parentVM, this.ServiceProvider);
        }

        private static string GeometryTypeName(BaseGeometry geometry)
        {
            if (geometry is Volume) return SIMULTAN.Lang.GEO_GEOMETRYTYPE_VOLUME;
            if (geometry is Face) return SIMULTAN.Lang.GEO_GEOMETRYTYPE_FACE;
            if (geometry is Edge) return SIMULTAN.Lang.GEO_GEOMETRYTYPE_EDGE;
            if (geometry is ProxyGeometry) return SIMULTAN.Lang.GEO_GEOMETRYTYPE_PROXY;
            if (geometry is Polyline) return SIMULTAN.Lang.GEO_GEOMETRYTYPE_POLYLINE;
            if (geometry is Vertex) return SIMULTAN.Lang.GEO_GEOMETRYTYPE_VERTEX;
            if (geometry is EdgeLoop) return SIMULTAN.Lang.GEO_GEOMETRYTYPE_EDGELOOP;
            return SIMULTAN.Lang.GEO_GEOMETRYTYPE_UNKNOWN;
        }

        /// <summary>
        /// Creates the property view model of a geometry, wrapped so that properties requiring a permission the model
        /// does not grant are read-only
        /// </summary>
        private object PropertyVMFromGeometry(BaseGeometry geometry)
        {
            var vmType = typeof(BaseGeometryPropertyVM<>).MakeGenericType(geometry.GetType());
            var vm = (BaseGeometryPropertyVM)Activator.CreateInstance(vmType, geometry, this.parentVM.UndoManager, this.parentVM);

            return new PropertyEditorTypeDescriptor<BaseGeometryPropertyVM>(vm,
                (descriptor, value) => new BaseGeometryPropertyDescriptor(descriptor, value));
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (!this.IsDisposed)
            {
                this.parentVM.PropertyChanged -= this.ParentVM_PropertyChanged;
                if (this.selectionModel != null)
                    this.selectionModel.SelectionChanged -= this.SelectionModel_SelectionChanged;
                this.Items = null;
                this.ComponentList = null;
            }
            base.Dispose(disposing);
        }
    }
}
