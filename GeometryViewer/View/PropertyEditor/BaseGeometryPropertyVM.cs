using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using GeometryViewer.View.PropertyEditor;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using System.ComponentModel;

namespace GeometryViewer.View.PropertyEditor
{
    /// <summary>
    /// Base view model for geometry properties
    /// </summary>
    public abstract class BaseGeometryPropertyVM : ViewModelBase
    {
        /// <summary>
        /// The model
        /// </summary>
        [Browsable(false)]
        public abstract GeometryModelData Model { get; }
        /// <summary>
        /// The geometry
        /// </summary>
        [Browsable(false)]
        public abstract BaseGeometry Geometry { get; }
    }

    /// <summary>
    /// Base view model for geometry properties
    /// </summary>
    /// <typeparam name="T">The geometry type</typeparam>
    public class BaseGeometryPropertyVM<T> : BaseGeometryPropertyVM
        where T : BaseGeometry
    {
        /// <summary>
        /// The geometry, for this viewmodel
        /// </summary>
        [Browsable(false)]
        public T Data { get; }
        /// <summary>
        /// Edits to Name go through this manager so they can be undone; IsVisible is written
        /// directly and bypasses it.
        /// </summary>
        private UndoRedoManager undoRedoManager;
        /// <summary>
        /// The manager for the undo / redo operations
        /// </summary>
        [Browsable(false)]
        public UndoRedoManager UndoRedoManager { get => undoRedoManager; }
        /// <summary>
        /// The main window view model
        /// </summary>
        [Browsable(false)]
        public MainWindowVM ParentVM { get; }

        /// <summary>
        /// The geometry
        /// </summary>
        public override BaseGeometry Geometry => this.Data;
        /// <summary>
        /// The model
        /// </summary>
        public override GeometryModelData Model => this.Data.ModelGeometry;

        /// <summary>
        /// The Geometry's Name
        /// </summary>
        [DisplayName("GEO_PROP_NAME")]
        [LogicalSortKey("A", "A")]
        [Category("GEO_CHARACTERISTICS")]
        [RequiresGeometryPermission(GeometryOperationPermissions.MetaDataWrite)]
        public string Name
        {
            get => Data.Name;
            // Registering the undo item is what applies the change; the setter never assigns
            // Data.Name itself.
            set => this.UndoRedoManager.Register(new PropertyUndoItem(this.Data, nameof(this.Data.Name), value));
        }

        /// <summary>
        /// The Geometry's color
        /// </summary>
        [DisplayName("GEO_PROP_COLOR")]
        [LogicalSortKey("B", "A")]
        [EditorTemplate("ColorButtonTemplate", ResourcePath = "pack://application:,,,/GeometryViewer;Component/View/PropertyEditor/GeometryViewerPropertyEditorTemplates.xaml")]
        [Category("GEO_CHARACTERISTICS")]
        [RequiresGeometryPermission(GeometryOperationPermissions.DerivedPropertiesWrite)]
        public DerivedColorPropertyVM Color
        {
            // A new view model is built on every read; its editor template changes the geometry,
            // so the setter does nothing.
            get => new DerivedColorPropertyVM(this.Data, this.UndoRedoManager);
            set { }
        }

        /// <summary>
        /// The Geometry's layer name and color
        /// </summary>
        [DisplayName("GEO_LAYER")]
        [LogicalSortKey("C", "A")]
        [EditorTemplate("ColorAndNameEditorTemplate", ResourcePath = "pack://application:,,,/GeometryViewer;Component/View/PropertyEditor/GeometryViewerPropertyEditorTemplates.xaml")]
        [Category("GEO_CHARACTERISTICS")]
        public NameAndColorVM LayerNameAndColor => new NameAndColorVM(Data.Layer.Name, Data.Layer.Color);

        /// <summary>
        /// Flag for the visibility of the Geometry
        /// </summary>
        [DisplayName("GEO_ISVISIBLE")]
        [LogicalSortKey("D", "A")]
        [Category("GEO_CHARACTERISTICS")]
        public bool IsVisible
        {
            get => Data.IsVisible;
            set => Data.IsVisible = value;
        }

        /// <summary>
        /// The geometry's parent (a surface)
        /// </summary>
        [DisplayName("GEO_PROP_PARENT")]
        [LogicalSortKey("E", "A")]
        [Category("GEO_CHARACTERISTICS")]
        [EditorTemplate("ParentGeometryEditorTemplate", ResourcePath = "pack://application:,,,/GeometryViewer;Component/View/PropertyEditor/GeometryViewerPropertyEditorTemplates.xaml")]
        [RequiresGeometryPermission(GeometryOperationPermissions.ConnectionsWrite)]
        public ParentPropertyVM Parent
        {
            // As with Color, the editor template works on the returned view model, and assignments
            // are ignored.
            get => new ParentPropertyVM(this.Data);
            set
            {
            }
        }

        /// <summary>
        /// The debug id of the Geometry
        /// </summary>
        [DisplayName("GEO_PROP_DEBUGID")]
        [LogicalSortKey("A", "z")]
        [Category("GEO_CAT_DEBUG")]
        [IsExpanded(forSummaryView: false, forDialog: true)]
        [DebugInfo()]
        public int Id => (int)Data.Id;

        /// <summary>
        /// Creates a new instance of this class
        /// </summary>
        /// <param name="data">The data, shown by this view model</param>
        /// <param name="undoManager">The manager for undo/redo operations</param>        
        public BaseGeometryPropertyVM(T data, UndoRedoManager undoManager, MainWindowVM parentVM)
        {
            this.Data = data;
            this.undoRedoManager = undoManager;
            this.ParentVM = parentVM;

            this.Data.PropertyChanged += this.Data_PropertyChanged;
            // This subscription is tied to the layer present at construction; if the geometry
            // later moves to another layer, the old one stays subscribed.
            this.Data.Layer.PropertyChanged += this.Layer_PropertyChanged;
        }

        /// <summary>
        /// Maps a geometry property name to the view model properties that must be re-raised; names
        /// not listed are not forwarded.
        /// </summary>
        private static Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(BaseGeometry.Name), new List<string>() {nameof(BaseGeometry.Name) }},
            { nameof(BaseGeometry.Color), new List<string>() {nameof(BaseGeometry.Color) }},
            { nameof(BaseGeometry.IsVisible), new List<string>() {nameof(BaseGeometry.IsVisible) }},
            { nameof(BaseGeometry.Parent), new List<string>() {nameof(BaseGeometry.Parent) }}
        };

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing before base.Dispose marks the object disposed, so handlers are removed
            // only once.
            if (!this.IsDisposed)
            {
                this.Data.PropertyChanged -= this.Data_PropertyChanged;
                this.Data.Layer.PropertyChanged -= this.Layer_PropertyChanged;
            };

            base.Dispose(disposing);
        }

        private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Name, Color, IsVisible and Parent each map to themselves; Color and Parent return
            // fresh view models, so their editors rebuild.
            if (propertyTranslation.ContainsKey(e.PropertyName))
                foreach (string property in propertyTranslation[e.PropertyName]) base.NotifyPropertyChanged(property);
        }

        private void Layer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.NotifyPropertyChanged(nameof(this.LayerNameAndColor));
        }
    }
}
