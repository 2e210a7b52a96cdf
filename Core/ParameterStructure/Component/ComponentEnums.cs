using System;

namespace ParameterStructure.Component
{
    /// <summary>
    /// The disciplines a parameter belongs to. A parameter may belong to several of them.
    /// </summary>
    [Flags]
    public enum Category
    {
        /// <summary>
        /// No category
        /// </summary>
        NoNe = 0,
        /// <summary>
        /// No category assigned yet (same value as <see cref="NoNe"/>)
        /// </summary>
        Undefined = NoNe,
        /// <summary>
        /// General information
        /// </summary>
        General = 1,
        /// <summary>
        /// Geometric information (dimensions, areas, volumes)
        /// </summary>
        Geometry = 2,
        /// <summary>
        /// Costs
        /// </summary>
        Costs = 4,
        /// <summary>
        /// Regulations and standards
        /// </summary>
        Regulations = 8,
        /// <summary>
        /// Heating
        /// </summary>
        Heating = 16,
        /// <summary>
        /// Cooling
        /// </summary>
        Cooling = 32,
        /// <summary>
        /// Humidity
        /// </summary>
        Humidity = 64,
        /// <summary>
        /// Air and ventilation
        /// </summary>
        Air = 128,
        /// <summary>
        /// Acoustics
        /// </summary>
        Acoustics = 256,
        /// <summary>
        /// Natural light
        /// </summary>
        Light_Natural = 512,
        /// <summary>
        /// Artificial light
        /// </summary>
        Light_Artificial = 1024,
        /// <summary>
        /// Water
        /// </summary>
        Water = 2048,
        /// <summary>
        /// Waste
        /// </summary>
        Waste = 4096,
        /// <summary>
        /// Electricity
        /// </summary>
        Electricity = 8192,
        /// <summary>
        /// Fire safety
        /// </summary>
        FireSafety = 16384,
        /// <summary>
        /// Measurement, control and regulation
        /// </summary>
        MSR = 32768,
        /// <summary>
        /// Communication
        /// </summary>
        Communication = 65536,
    }

    /// <summary>
    /// The direction in which the value of a parameter flows. <see cref="Input"/> and <see cref="Output"/> are bits,
    /// <see cref="MIXED"/> is both of them, so <c>InfoFlow.Output | InfoFlow.Input</c> equals <see cref="MIXED"/>.
    /// Several names denote the same direction (the older upper case names and the mapping names).
    /// </summary>
    public enum InfoFlow
    {
        /// <summary>
        /// No direction set
        /// </summary>
        Undefined = 0,
        /// <summary>
        /// The value is entered by the user and is read by calculations
        /// </summary>
        Input = 1,
        /// <summary>
        /// Same as <see cref="Input"/>
        /// </summary>
        INPUT = Input,
        /// <summary>
        /// The value is written by calculations; users cannot set it
        /// </summary>
        Output = 2,
        /// <summary>
        /// Same as <see cref="Output"/>
        /// </summary>
        OUPUT = Output,
        /// <summary>
        /// Same as <see cref="Output"/>
        /// </summary>
        Out = Output,
        /// <summary>
        /// A mapping writes into the parameter (same as <see cref="Output"/>)
        /// </summary>
        Target = Output,
        /// <summary>
        /// The value is read and written (input and output)
        /// </summary>
        MIXED = Input | Output,
        /// <summary>
        /// A mapping writes into the parameter, which may also be read (same as <see cref="MIXED"/>)
        /// </summary>
        TargetFromSource = MIXED,
        /// <summary>
        /// The value is taken from the parameter of the same name in a referenced component
        /// </summary>
        REF_IN = 4,
        /// <summary>
        /// Same as <see cref="REF_IN"/>
        /// </summary>
        FromReference = REF_IN,
        /// <summary>
        /// The value comes from its source (a referenced component); same as <see cref="REF_IN"/>
        /// </summary>
        Source = REF_IN,
        /// <summary>
        /// The value is an input that is computed by a calculation of another component
        /// </summary>
        CALC_IN = 8,
        /// <summary>
        /// The value is set automatically (e.g. from geometry)
        /// </summary>
        AUTOMATIC = 16,
        /// <summary>
        /// The parameter describes the type of the component
        /// </summary>
        TYPE = 32,
    }

    /// <summary>
    /// The access rights of a role on a component
    /// </summary>
    [Flags]
    public enum ComponentAccessType
    {
        /// <summary>
        /// No access
        /// </summary>
        None = 0,
        /// <summary>
        /// Same as <see cref="None"/>
        /// </summary>
        NoAccess = None,
        /// <summary>
        /// The component may be read
        /// </summary>
        Read = 1,
        /// <summary>
        /// The component may be changed
        /// </summary>
        Write = 2,
        /// <summary>
        /// The component may be supervised (checked)
        /// </summary>
        Supervise = 4,
        /// <summary>
        /// The component may be released (published)
        /// </summary>
        Release = 8,
        /// <summary>
        /// Editing needs write access
        /// </summary>
        Edit = Write,
        /// <summary>
        /// Editing needs write access
        /// </summary>
        Editor = Write,
        /// <summary>
        /// Editing needs write access
        /// </summary>
        edit = Write,
        /// <summary>
        /// Sharing (adding slots, references) needs write access
        /// </summary>
        Share = Write,
        /// <summary>
        /// Adding or removing parameters needs write access
        /// </summary>
        CanContainParameters = Write,
        /// <summary>
        /// All rights
        /// </summary>
        All = Read | Write | Supervise | Release,
    }

    /// <summary>
    /// The roles of the users of a project. Every component has an access tracker per role.
    /// </summary>
    public enum ComponentManagerType
    {
        /// <summary>
        /// No role (no user logged in)
        /// </summary>
        None = 0,
        /// <summary>
        /// The administrator of the project
        /// </summary>
        Admin = 1,
        /// <summary>
        /// Same as <see cref="Admin"/>
        /// </summary>
        ADMINISTRATOR = Admin,
        /// <summary>
        /// Moderator
        /// </summary>
        Moderator = 2,
        /// <summary>
        /// Energy network operator
        /// </summary>
        EnergyNetworkOperator = 3,
        /// <summary>
        /// Energy supplier
        /// </summary>
        EnergySupplier = 4,
        /// <summary>
        /// Building developer
        /// </summary>
        BuildingDeveloper = 5,
        /// <summary>
        /// Building operator
        /// </summary>
        BuildingOperator = 6,
        /// <summary>
        /// Architecture
        /// </summary>
        Architecture = 7,
        /// <summary>
        /// Fire safety
        /// </summary>
        FireSafety = 8,
        /// <summary>
        /// Building physics
        /// </summary>
        BuildingPhysics = 9,
        /// <summary>
        /// Mechanical, electrical and plumbing planning
        /// </summary>
        MEP = 10,
        /// <summary>
        /// Process measuring and control
        /// </summary>
        ProcessMeasuringControl = 11,
        /// <summary>
        /// Building contractor
        /// </summary>
        BuildingContractor = 12,
        /// <summary>
        /// Guest
        /// </summary>
        Guest = 13,
        /// <summary>
        /// Role of system users that only list the resources of a project
        /// </summary>
        ResourceList = 14,
    }

    /// <summary>
    /// How the children of a component are sorted in the user interface
    /// </summary>
    public enum ComponentContentSorting
    {
        /// <summary>
        /// Sorted by name
        /// </summary>
        Name = 0,
        /// <summary>
        /// Sorted by slot (the order given by the slots)
        /// </summary>
        Order = 1,
    }

    /// <summary>
    /// The state of the access profile of a component, derived from the last write, supervise and release times
    /// </summary>
    public enum ComponentValidity
    {
        /// <summary>
        /// The accesses happened in the expected order (write, supervise, release)
        /// </summary>
        Valid = 0,
        /// <summary>
        /// The component was written after it had been released
        /// </summary>
        WriteAfterRelease = 1,
        /// <summary>
        /// The component was written after it had been supervised
        /// </summary>
        WriteAfterSupervise = 2,
        /// <summary>
        /// The component was supervised after it had been released
        /// </summary>
        SuperviseAfterRelease = 3,
    }

    /// <summary>
    /// Who may see a component
    /// </summary>
    public enum ComponentVisibility
    {
        /// <summary>
        /// Only visible inside the project
        /// </summary>
        Hidden = 0,
        /// <summary>
        /// Visible to other projects and to exports of public components
        /// </summary>
        Public = 1,
        /// <summary>
        /// Binary component: its contents are always readable, but not editable
        /// </summary>
        Binary = 2,
        /// <summary>
        /// Visible inside the project only, and kept from being published
        /// </summary>
        Protected = 3,
    }

    /// <summary>
    /// Handler for <see cref="Component.IsBeingDeleted"/>
    /// </summary>
    /// <param name="sender">The component that is being deleted</param>
    public delegate void IsBeingDeletedEventHandler(object sender);
}
