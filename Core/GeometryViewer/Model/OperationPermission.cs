using System;

namespace GeometryViewer.Model
{
    /// <summary>
    /// Operations that may be carried out on the geometry of a model. Several names stand for the same operation.
    /// </summary>
    [Flags]
    public enum GeometryOperationPermissions
    {
        /// <summary>
        /// No operation is allowed
        /// </summary>
        None = 0,
        /// <summary>
        /// New geometry may be created
        /// </summary>
        Create = 1 << 0,
        /// <summary>
        /// Geometry may be removed
        /// </summary>
        Delete = 1 << 1,
        /// <summary>
        /// Geometry may be moved or rotated as a whole
        /// </summary>
        Move = 1 << 2,
        /// <summary>
        /// Vertices may be moved relative to each other (changes the shape)
        /// </summary>
        Deform = 1 << 3,
        /// <summary>
        /// Sub-geometry (e.g. the vertices of a face) may be added to or removed from a model
        /// </summary>
        AddRemoveSubGeometry = 1 << 4,
        /// <summary>
        /// The name of geometry may be changed
        /// </summary>
        Rename = 1 << 5,
        /// <summary>
        /// The color of geometry may be changed
        /// </summary>
        ChangeColor = 1 << 6,
        /// <summary>
        /// Connections (components, parent geometry) may be changed
        /// </summary>
        ConnectionsWrite = 1 << 7,
        /// <summary>
        /// The properties of geometry may be changed at all
        /// </summary>
        Modify = 1 << 8,

        /// <summary>
        /// Same as <see cref="Create"/>
        /// </summary>
        CreateGeometry = Create,
        /// <summary>
        /// Same as <see cref="Create"/>
        /// </summary>
        GeometryCreate = Create,
        /// <summary>
        /// Same as <see cref="Delete"/>
        /// </summary>
        DeleteGeometry = Delete,
        /// <summary>
        /// Same as <see cref="Delete"/>
        /// </summary>
        Deletion = Delete,
        /// <summary>
        /// Same as <see cref="Delete"/>
        /// </summary>
        GeometryRemove = Delete,
        /// <summary>
        /// Editing geometry: moving and deforming
        /// </summary>
        EditGeometry = Move | Deform,
        /// <summary>
        /// Same as <see cref="EditGeometry"/>
        /// </summary>
        Edit_Geometry = EditGeometry,
        /// <summary>
        /// Same as <see cref="EditGeometry"/>
        /// </summary>
        GeometryEdit = EditGeometry,
        /// <summary>
        /// Writing the meta data (name) of geometry, same as <see cref="Rename"/>
        /// </summary>
        MetaDataWrite = Rename,
        /// <summary>
        /// Writing derived properties (color) of geometry, same as <see cref="ChangeColor"/>
        /// </summary>
        DerivedPropertiesWrite = ChangeColor,

        /// <summary>
        /// All operations
        /// </summary>
        All = Create | Delete | Move | Deform | AddRemoveSubGeometry | Rename | ChangeColor | ConnectionsWrite | Modify,
    }

    /// <summary>
    /// Operations that may be carried out on the layers of a model
    /// </summary>
    [Flags]
    public enum LayerOperationPermissions
    {
        /// <summary>
        /// No operation is allowed
        /// </summary>
        None = 0,
        /// <summary>
        /// Layers may be added
        /// </summary>
        AddLayers = 1 << 0,
        /// <summary>
        /// Layers may be deleted
        /// </summary>
        DeleteLayers = 1 << 1,
        /// <summary>
        /// Layers may be reordered and moved to another parent layer
        /// </summary>
        ReorderLayers = 1 << 2,
        /// <summary>
        /// Name and visibility of layers may be changed
        /// </summary>
        ModifyLayerInfo = 1 << 3,
        /// <summary>
        /// The color of layers may be changed
        /// </summary>
        ChangeColor = 1 << 4,
        /// <summary>
        /// Geometry may be assigned to another layer
        /// </summary>
        AssignLayer = 1 << 5,

        /// <summary>
        /// Same as <see cref="AddLayers"/>
        /// </summary>
        CreateLayer = AddLayers,
        /// <summary>
        /// Same as <see cref="DeleteLayers"/>
        /// </summary>
        DeleteLayer = DeleteLayers,
        /// <summary>
        /// Editing layers: name, visibility, color and order
        /// </summary>
        EditLayer = ModifyLayerInfo | ChangeColor | ReorderLayers,

        /// <summary>
        /// All operations
        /// </summary>
        All = AddLayers | DeleteLayers | ReorderLayers | ModifyLayerInfo | ChangeColor | AssignLayer,
    }

    /// <summary>
    /// Operations that may be carried out on a geometry model as a whole
    /// </summary>
    [Flags]
    public enum GeometryModelOperationPermissions
    {
        /// <summary>
        /// No operation is allowed
        /// </summary>
        None = 0,
        /// <summary>
        /// Other models may be linked into this model
        /// </summary>
        LinkModel = 1 << 0,
        /// <summary>
        /// Linked models may be removed from this model
        /// </summary>
        DeleteModel = 1 << 1,

        /// <summary>
        /// All operations
        /// </summary>
        All = LinkModel | DeleteModel,
    }

    /// <summary>
    /// The operations a user may carry out on a <see cref="GeometryModel"/>
    /// </summary>
    public class OperationPermission
    {
        /// <summary>
        /// Permissions for the geometry
        /// </summary>
        public GeometryOperationPermissions GeometryPermissions { get; }
        /// <summary>
        /// Permissions for the layers
        /// </summary>
        public LayerOperationPermissions LayerPermissions { get; }
        /// <summary>
        /// Permissions for the model as a whole
        /// </summary>
        public GeometryModelOperationPermissions ModelPermissions { get; }

        /// <summary>
        /// Creates a new set of permissions
        /// </summary>
        public OperationPermission(GeometryOperationPermissions geometryPermissions, LayerOperationPermissions layerPermissions,
            GeometryModelOperationPermissions modelPermissions)
        {
            this.GeometryPermissions = geometryPermissions;
            this.LayerPermissions = layerPermissions;
            this.ModelPermissions = modelPermissions;
        }

        /// <summary>
        /// Nothing may be changed (read-only model)
        /// </summary>
        public static OperationPermission None { get; } =
            new OperationPermission(GeometryOperationPermissions.None, LayerOperationPermissions.None, GeometryModelOperationPermissions.None);

        /// <summary>
        /// The permissions of a normal, editable model: everything may be changed
        /// </summary>
        public static OperationPermission DefaultWallModelPermissions { get; } =
            new OperationPermission(GeometryOperationPermissions.All, LayerOperationPermissions.All, GeometryModelOperationPermissions.All);
    }
}
