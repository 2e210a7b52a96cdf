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
    }
}
