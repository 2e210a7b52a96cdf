using System;

namespace SIMULTAN.Util.ElevationProvider
{
    /// <summary>
    /// Marks a class implementing <see cref="IElevationProvider"/> in a plugin assembly, so that it is offered to the user
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ElevationProviderAttribute : Attribute { }

    /// <summary>
    /// Marks a class implementing <see cref="IBulkElevationProvider"/> in a plugin assembly, so that it is offered to the user
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class BulkElevationProviderAttribute : Attribute { }
}
