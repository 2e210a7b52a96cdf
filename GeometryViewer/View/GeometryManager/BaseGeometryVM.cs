using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using SIMULTAN;
using SIMULTAN.Util;
using SIMULTAN.Util.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Controls;
using GeometryViewer.View.Filter;
using System.ComponentModel;

namespace GeometryViewer.View.GeometryManager
{
    /// <summary>
    /// VM representing a geometry shown in the Geometry tab of the Model Explorer
    /// </summary>
    public class BaseGeometryVM : BaseTreeViewItemVM, IDisposable
    {
        private GeometryManagerVM parentVM;

        /// <summary>
        /// Gets the wrapped geometry
        /// </summary>
        public BaseGeometry Geometry { get; private set; }

        /// <summary>
        /// Gets the type of the geometry
        /// </summary>
        public string GeometryType
        {
            get
            {
                // The first matching type wins, so a type deriving from another listed type must
                // be checked before its base. Unlisted types fall back to the unknown label.
                if (Geometry is Volume) return Lang.GEO_GEOMETRYTYPE_VOLUME;
                if (Geometry is Face) return Lang.GEO_GEOMETRYTYPE_FACE;
                if (Geometry is Edge) return Lang.GEO_GEOMETRYTYPE_EDGE;
                if (Geometry is ProxyGeometry) return Lang.GEO_GEOMETRYTYPE_PROXY;
                if (Geometry is Polyline) return Lang.GEO_GEOMETRYTYPE_POLYLINE;
                if (Geometry is Vertex) return Lang.GEO_GEOMETRYTYPE_VERTEX;
                if (Geometry is EdgeLoop) return Lang.GEO_GEOMETRYTYPE_EDGELOOP;
                return Lang.GEO_GEOMETRYTYPE_UNKNOWN;
            }
        }
        /// <summary>
        /// Gets the index of the geometry type used for sorting the list
        /// </summary>
        public int GeometryTypeSortIndex
        {
            get
            {
                // Uses the same order as GeometryType. Unlisted types get 100 so they sort after
                // all known types.
                if (Geometry is Volume) return 1;
                if (Geometry is Face) return 2;
                if (Geometry is Edge) return 3;
                if (Geometry is ProxyGeometry) return 4;
                if (Geometry is Polyline) return 5;
                if (Geometry is Vertex) return 6;
                if (Geometry is EdgeLoop) return 7;
                return 100;
            }
        }

        public DerivedColor Color
        {
            get
            {
                return Geometry.Color;
            }
            set
            {
                // Geometry.Color is not assigned here. The change is handed to the undo manager as
                // a PropertyUndoItem so it can be undone.
                parentVM.UndoManager.Register(new PropertyUndoItem(Geometry, nameof(Color), value));
                // Raised here regardless of whether the geometry also reports the change through
                // Geometry_PropertyChanged.
                NotifyPropertyChanged(nameof(Color));
            }
        }

        /// <summary>
        /// Gets the name of the wrapped geometry
        /// </summary>
        public String Name
        {
            get { return Geometry.Name; }
            set
            {
                // Like Color, a rename is handed to the undo manager instead of being written to
                // Geometry.Name here.
                parentVM.UndoManager.Register(new PropertyUndoItem(Geometry, nameof(Name), value));
                NotifyPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// True, if the name of the geometry can be edited by the user
        /// </summary>
        public bool IsNameEditable => Geometry.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.Modify
                                                                                                         | GeometryOperationPermissions.Rename);

        /// <summary>
        /// True, when the color can be changed
        /// </summary>
        public bool IsColorEditable => Geometry.ModelGeometry.Model.Permissions.GeometryPermissions.HasFlag(GeometryOperationPermissions.Modify
                                                                                                          | GeometryOperationPermissions.ChangeColor);

        /// <summary>
        /// True, if the geometry is visible
        /// </summary>
        public bool IsVisible
        {
            get { return Geometry.IsVisible; }
            // Visibility is written straight to the geometry and bypasses the undo manager. The
            // notification arrives only through Geometry_PropertyChanged.
            set { Geometry.IsVisible = value; }
        }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="geometry">The wrapped geometry</param>
        public BaseGeometryVM(BaseGeometry geometry, GeometryManagerVM parentVM)
        {
            this.Geometry = geometry;
            this.parentVM = parentVM;
            // This subscription keeps the view model reachable from the geometry until Dispose
            // removes it.
            this.Geometry.PropertyChanged += Geometry_PropertyChanged;
        }

        /// <summary>
        /// Checks, wheter the geometry can be filtered by the filter
        /// True if 
        /// 1) filter == null
        /// 2) filter.IsMatch(Geometry) == true
        /// </summary>
        /// <param name="geometry">The geometry to check wheter it should be filtered by setting the u/v values</param>
        /// <param name="filter">The filter to apply</param>
        /// <returns>True if there is no filter or when the geometry can be filtered</returns>
        public static bool IsFilterMatch(BaseGeometry geometry, IFilter filter)
        {
            // A null filter matches every geometry.
            if (filter == null)
                return true;

            return filter.IsMatch(geometry);
        }

        /// <summary>
        /// Filters the current view model based on the passed filter and highlights all string properties that match the regex
        /// This function also caches child visible nodes
        /// </summary>
        /// <param name="filter">Current filter to apply</param>
        /// <param name="highlightRegex">Highlight regex for all string properties that match the regex</param>
        /// <returns>True, if the viewmodel is not filtered and should be displayed</returns>
        public override bool Filter(IFilter filter, Regex highlightRegex)
        {
            return base.Filter(filter, highlightRegex);
        }

        /// <summary>
        /// Translater from BaseGeometry property names to local property names
        /// </summary>
        private static readonly Dictionary<string, string> propertyTranslator =
            new Dictionary<string, string>
            {
                {nameof(BaseGeometry.Name), nameof(Name)},
                {nameof(BaseGeometry.Color), nameof(Color)},
                {nameof(BaseGeometry.IsVisible), nameof(IsVisible)},
            };

        private void Geometry_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Name, Color and IsVisible are forwarded, renamed to this view model's property
            // names. Other geometry properties are ignored.
            if (BaseGeometryVM.propertyTranslator.ContainsKey(e.PropertyName))
                this.NotifyPropertyChanged(BaseGeometryVM.propertyTranslator[e.PropertyName]);
        }

        #region Dispose

        /// <summary>
        /// Checks, wheter the object is disposed
        /// </summary>
        protected bool IsDisposed { get; private set; }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the object
        /// </summary>
        /// <param name="isDisposing">True, when the object is actively disposed</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Repeated calls unsubscribe only once. isDisposing does not change what is released.
            if (!IsDisposed)
            {
                Geometry.PropertyChanged -= Geometry_PropertyChanged;
            }

            IsDisposed = true;
        }

        #endregion
    }
}
