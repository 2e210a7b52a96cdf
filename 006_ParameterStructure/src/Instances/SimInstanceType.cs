namespace ParameterStructure.Instances
{
    /// <summary>
    /// The kind of geometry the instances of a component are placed in (see
    /// <see cref="ParameterStructure.Component.Component.InstanceType"/>)
    /// </summary>
    public enum SimInstanceType
    {
        /// <summary>The component has no instances in geometry</summary>
        None = 0,
        /// <summary>Instances on faces inside the building (walls, floors, openings)</summary>
        Internal = 1,
        /// <summary>Same as <see cref="Internal"/>: one instance per geometry element</summary>
        GEOMETRY_SINGLE = Internal,
        /// <summary>Instances in volumes (rooms, zones)</summary>
        Volume = 2,
        /// <summary>Same as <see cref="Volume"/>: the instance takes the form of a volume</summary>
        FORM_INSTANCE = Volume,
        /// <summary>Instances aligned with a geometry element (e.g. layers of a wall)</summary>
        AlignedWith = 3,
        /// <summary>Instances contained in a geometry element (e.g. devices in a room)</summary>
        ContainedIn = 4,
        /// <summary>Instances at nodes of flow networks</summary>
        NetworkNode = 5,
        /// <summary>Instances at edges of flow networks</summary>
        NetworkEdge = 6,
        /// <summary>Buildings of the site planner</summary>
        Building = 7,
    }
}
