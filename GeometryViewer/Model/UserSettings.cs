using System.Windows;
using System.ComponentModel;
using System.Windows.Input;
using SIMULTAN.Util;
using SIMULTAN;

namespace GeometryViewer.Model
{
    /// <summary>
    /// User-adjustable settings for the GeometryModeler
    /// </summary>
    public class UserSettings : INotifyPropertyChanged
    {
        /// <summary>
        /// The singleton instance of the UserSettings
        /// </summary>
        public static UserSettings Instance => instance;
        /// <summary>
        /// Created by the static initializer, so the constructor runs once before Instance can be
        /// read. The constructor stays public, so further instances can be built. Each one
        /// reassigns every static gesture to its default, discarding gestures set in between.
        /// </summary>
        private static UserSettings instance = new UserSettings();

        #region Storage Methods

        /// <summary>
        /// Window placement uses plain auto-properties and raises no PropertyChanged. Bindings are
        /// not refreshed when code assigns these values.
        /// </summary>
        public double WindowLeft { get; set; }
        public double WindowTop { get; set; }
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
        public bool WindowMaximized { get; set; }

        #endregion

        #region Shortcuts

        // Selection
        /// <summary>
        /// The InputGesture to select all objects
        /// </summary>
        public static InputGesture SelectAllGesture { get; set; }

        /// <summary>
        /// The InputGesture to select all objects without applying any filters
        /// </summary>
        public static InputGesture SelectAllNoFilterGesture { get; set; }

        // Transformations
        /// <summary>
        /// The InputGesture to start moving the current selection
        /// </summary>
        public static InputGesture MoveGesture { get; set; }

        /// <summary>
        /// The InputGesture to start scaling the current selection
        /// </summary>
        public static InputGesture ScaleGesture { get; set; }

        /// <summary>
        /// The InputGesture to start rotating the current selection
        /// </summary>
        public static InputGesture RotateGesture { get; set; }

        // Interaction
        /// <summary>
        /// The InputGesture to accept a transformation or selection operation
        /// </summary>
        public static InputGesture AcceptGesture { get; set; }

        /// <summary>
        /// The InputGesture to cancel a transformation or selection operation, or to clear the current selection
        /// </summary>
        public static InputGesture CancelGesture { get; set; }

        /// <summary>
        /// The InputGesture to set the reference point for a transformation operation
        /// </summary>
        public static InputGesture SetReferencePointGesture { get; set; }

        // Selection Modes
        /// <summary>
        /// The InputGesture to switch to Vertex selection mode
        /// </summary>
        public static InputGesture SelectVerticesGesture { get; set; }

        /// <summary>
        /// The InputGesture to switch to Edge selection mode
        /// </summary>
        public static InputGesture SelectEdgesGesture { get; set; }

        /// <summary>
        /// The InputGesture to switch to Face selection mode
        /// </summary>
        public static InputGesture SelectFacesGesture { get; set; }

        /// <summary>
        /// The InputGesture to switch to Volume selection mode
        /// </summary>
        public static InputGesture SelectVolumesGesture { get; set; }

        // Geometry-Creation
        /// <summary>
        /// The InputGesture to start extrusion of the current selection
        /// </summary>
        public static InputGesture ExtrudeGesture { get; set; }

        /// <summary>
        /// The InputGesture to start connecting the current selection
        /// </summary>
        public static InputGesture ConnectGesture { get; set; }

        /// <summary>
        /// The InputGesture to start creating a new polyline
        /// </summary>
        public static InputGesture DrawPolylineGesture { get; set; }

        // Misc
        /// <summary>
        /// The InputGesture to set the view the matches the currently selected element.
        /// </summary>
        public static InputGesture AlignViewGesture { get; set; }

        /// <summary>
        /// The InputGesture to delete the current selection
        /// </summary>
        public static InputGesture DeleteGesture { get; set; }

        /// <summary>
        /// The InputGesture to copy the current selection to the clipboard
        /// </summary>
        public static InputGesture CopyGesture { get; set; }

        /// <summary>
        /// The InputGesture to paste the clipbaord content at the current position
        /// </summary>
        public static InputGesture PasteGesture { get; set; }

        /// <summary>
        /// The InputGesture to paste the clipbaord content at the current position, and immediately enter transform mode
        /// </summary>
        public static InputGesture PasteAlignedGesture { get; set; }

        /// <summary>
        /// The InputGesture to save the current GeometryModels to file
        /// </summary>
        public static InputGesture SaveGesture { get; set; }

        #region Integration

        /// <summary>
        /// The InputGesture to create a parent for the current selection
        /// </summary>
        public static InputGesture ParentGesture { get; set; }
        /// <summary>
        /// The InputGesture to remove the existing parent of the current selection
        /// </summary>
        public static InputGesture UnparentGesture { get; set; }

        #endregion

        #endregion

        #region General Settings

        /// <summary>
        /// The vertex snap-distance. -1 = use bbox
        /// </summary>
        public double SnapPointDistance { get; set; }

        /// <summary>
        /// The edge snap distance. -1 = use bbox;
        /// </summary>
        public double SnapLineDistance { get; set; }

        /// <summary>
        /// The distance used for direction snapping
        /// </summary>
        public double SnapDirectionDistance { get; set; }

        /// <summary>
        /// The snap switches raise PropertyChanged on every assignment, even when the value is
        /// unchanged. The object-list filters below compare first.
        /// </summary>
        private bool isPointSnapEnabled;
        /// <summary>
        /// Enables or disables snapping to existing vertices
        /// </summary>
        public bool IsPointSnapEnabled
        {
            get => isPointSnapEnabled;
            set
            {
                this.isPointSnapEnabled = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsPointSnapEnabled)));
            }
        }

        private bool isMiddleSnapEnabled;
        /// <summary>
        /// Enables or disables snapping to edge middles
        /// </summary>
        public bool IsMiddleSnapEnabled
        {
            get => isMiddleSnapEnabled;
            set
            {
                this.isMiddleSnapEnabled = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsMiddleSnapEnabled)));
            }
        }

        private bool isLineSnapEnabled;
        /// <summary>
        /// Enables or disables snapping to edges
        /// </summary>
        public bool IsLineSnapEnabled
        {
            get => isLineSnapEnabled;
            set
            {
                this.isLineSnapEnabled = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsLineSnapEnabled)));
            }
        }

        private bool isDirectionSnapEnabled;
        /// <summary>
        /// Enables or disables snapping to angle increments
        /// </summary>
        public bool IsDirectionSnapEnabled
        {
            get => isDirectionSnapEnabled;
            set
            {
                this.isDirectionSnapEnabled = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.IsDirectionSnapEnabled)));
            }
        }
        /// <summary>
        /// The minimum distance for deleted vertices in a connection cleanup procedure
        /// </summary>
        public double CleanupTolerance { get; set; }
        
        /// <summary>
        /// Object-list filters notify only on an actual change, so assigning the current value
        /// raises nothing.
        /// </summary>
        private bool geometryListShowVertices;
        /// <summary>
        /// Should vertices be displayed in the ObjectList?
        /// </summary>
        public bool GeometryListShowVertices
        {
            get => this.geometryListShowVertices;
            set
            {
                if (geometryListShowVertices != value)
                {
                    this.geometryListShowVertices = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.GeometryListShowVertices)));
                }
            }
        }

        private bool geometryListShowEdges;
        /// <summary>
        /// Should edges be displayed in the ObjectList?
        /// </summary>
        public bool GeometryListShowEdges
        {
            get => this.geometryListShowEdges;
            set
            {
                if (geometryListShowEdges != value)
                {
                    this.geometryListShowEdges = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.GeometryListShowEdges)));
                }
            }
        }

        private bool geometryListShowFaces;
        /// <summary>
        /// Should faces be displayed in the ObjectList?
        /// </summary>
        public bool GeometryListShowFaces
        {
            get => this.geometryListShowFaces;
            set
            {
                if (geometryListShowFaces != value)
                {
                    this.geometryListShowFaces = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.GeometryListShowFaces)));
                }
            }
        }

        private bool geometryListShowVolumes;
        /// <summary>
        /// Should volumes be displayed in the ObjectList?
        /// </summary>
        public bool GeometryListShowVolumes
        {
            get => this.geometryListShowVolumes;
            set
            {
                if (geometryListShowVolumes != value)
                {
                    this.geometryListShowVolumes = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.GeometryListShowVolumes)));
                }
            }
        }

        private bool geometryListShowProxyGeometries;
        /// <summary>
        /// Should proxy geometries be displayed in the ObjectList?
        /// </summary>
        public bool GeometryListShowProxyGeometries
        {
            get => this.geometryListShowProxyGeometries;
            set
            {
                if (geometryListShowProxyGeometries != value)
                {
                    this.geometryListShowProxyGeometries = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.GeometryListShowProxyGeometries)));
                }
            }
        }

        private bool geometryListShowPolyLines;
        /// <summary>
        /// Should polylines be displayed in the ObjectList?
        /// </summary>
        public bool GeometryListShowPolyLines
        {
            get => this.geometryListShowPolyLines;
            set
            {
                if (geometryListShowPolyLines != value)
                {
                    this.geometryListShowPolyLines = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.GeometryListShowPolyLines)));
                }
            }
        }

        private bool geometryListShowEdgeLoops;
        /// <summary>
        /// Should edge loops be displayed in the ObjectList?
        /// </summary>
        public bool GeometryListShowEdgeLoops
        {
            get => this.geometryListShowEdgeLoops;
            set
            {
                if (geometryListShowEdgeLoops != value)
                {
                    this.geometryListShowEdgeLoops = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.GeometryListShowEdgeLoops)));
                }
            }
        }

        private bool showOffsetSurfaces;
        /// <summary>
        /// Should the surfaces for the volumes be calculated?
        /// </summary>
        public bool ShowOffsetSurfaces
        {
            get => this.showOffsetSurfaces;
            set
            {
                // Notifies on every assignment, unchanged values included.
                this.showOffsetSurfaces = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowOffsetSurfaces)));
            }
        }

        /// <summary>
        /// How long to wait after the last property change before starting to recalculate the offset surface geometry
        /// </summary>
        public int OffsetSurfaceRecalcDelay
        {
            // The value lives in AppSettings.Instance, not in this object. Reads and writes go
            // straight through, and UserSettings raises no PropertyChanged for it. The constructor
            // does not set it, so its starting value is whatever AppSettings holds.
            get => AppSettings.Instance.OffsetSurfaceRecalcDelay;
            set => AppSettings.Instance.OffsetSurfaceRecalcDelay = value;
        }

        /// <summary>
        /// The movement speed for the Forward mode.
        /// A value of 1 moves the camera 1 world space unit per second  
        /// </summary>
        public double ForwardMoveSpeed { get; set; }

        /// <summary>
        /// Size compares by value. Assigning new Size(9, 9) while the size is already 9 x 9 raises
        /// no notification.
        /// </summary>
        private Size pointSize;
        /// <summary>
        /// The size by which the points in the Map are displayed
        /// </summary>
        public Size PointSize
        {
            get => pointSize;
            set
            {
                if (this.pointSize != value)
                {
                    this.pointSize = value;
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.PointSize)));
                }
            }
        }

        /// <summary>
        /// Not set in the constructor, so it starts at default(GeometrySelectionMode). Notifies on
        /// every assignment.
        /// </summary>
        private GeometrySelectionMode selectionMode;
        /// <summary>
        /// How should the view respond to mouse clicks?
        /// </summary>
        public GeometrySelectionMode SelectionMode
        {
            get => selectionMode;
            set
            {
                this.selectionMode = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.SelectionMode)));
            }
        }

        /// <summary>
        /// Not set in the constructor, so the menu starts hidden.
        /// </summary>
        private bool showSelectionMenu;
        /// <summary>
        /// True to display the menu on the left hand side that allows selection of the selection mode;
        /// False to hide it.
        /// </summary>
        public bool ShowSelectionMenu
        {
            get => showSelectionMenu;
            set
            {
                this.showSelectionMenu = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.ShowSelectionMenu)));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// No handler can be attached while the constructor runs, so the initial assignments there
        /// reach no listener.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Inits

        /// <summary>
        /// Initializes a new instance of <see cref="UserSettings"/>
        /// </summary>
        public UserSettings()
        {            
            // General Settings
            WindowLeft = 100;
            // Default placement is a 1280 x 768 window, not maximized, with its top-left corner at
            // 100, 100.
            WindowTop = 100;
            WindowWidth = 1280;
            WindowHeight = 768;
            WindowMaximized = false;

            // All four snap modes start enabled. The vertex radius of 15 is wider than the edge
            // radius of 7. No default uses the -1 bounding-box value.
            SnapPointDistance = 15;
            IsPointSnapEnabled = true;

            SnapLineDistance = 7;
            IsMiddleSnapEnabled = true;
            IsLineSnapEnabled = true;

            SnapDirectionDistance = 30;
            IsDirectionSnapEnabled = true;

            CleanupTolerance = 0.05;

            // Off by default, so offset surfaces are not calculated until enabled.
            ShowOffsetSurfaces = false;

            // The field starts as Size(0, 0), so this assignment differs from it and passes the
            // equality check in the setter.
            PointSize = new Size(9, 9);
            
            // The gestures are static but set here, not in a static initializer. Creating any
            // UserSettings therefore overwrites all of them, and none of these assignments raise
            // PropertyChanged. Defaults are parsed from the Lang strings. ShortcutLocExtension
            // reads them back through reflection and throws for any gesture that is null or is
            // neither a KeyGesture nor a SingleKeyGesture.
            SelectAllGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_SELECTALL);
            SelectAllNoFilterGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_SELECTALLNOFILTER);
            MoveGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_MOVE);
            ScaleGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_SCALE);
            RotateGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_ROTATE);
            ExtrudeGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_EXTRUDE);
            ConnectGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_CONNECT);
            DrawPolylineGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_DRAWPOLYLINE);
            AcceptGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_ACCEPT);
            CancelGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_CANCEL);
            SetReferencePointGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_SETREFERENCE);
            AlignViewGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_ALIGNVIEW);
            DeleteGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_DELETE);
            CopyGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_COPY);
            PasteGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_PASTE);
            PasteAlignedGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_PASTE_ALIGNED);
            SelectVerticesGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_SELECTVERTICES);
            SelectEdgesGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_SELECTEDGES);
            SelectFacesGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_SELECTFACES);
            SelectVolumesGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_SELECTVOLUMES);
            SaveGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_SAVE);
            ParentGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_MAKEPARENT);
            UnparentGesture = CustomGestureConverter.FromInvariantString(Lang.GEO_DEFAULT_KEYBINDING_UNPARENT);

            // 1.5 world units per second, so moving forward for 2 seconds carries the camera 3
            // units.
            ForwardMoveSpeed = 1.5;

            // Vertices start hidden in the object list and every other kind is shown. Assigning
            // false to vertices matches the field's initial value, so that setter raises nothing.
            GeometryListShowVertices = false;
            GeometryListShowEdges = true;
            GeometryListShowFaces = true;
            GeometryListShowVolumes = true;
            GeometryListShowProxyGeometries = true;
            GeometryListShowPolyLines = true;
            GeometryListShowEdgeLoops = true;
        }

        #endregion
    }
}
