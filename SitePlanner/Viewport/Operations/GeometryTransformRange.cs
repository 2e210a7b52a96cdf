/*
 * Scope of a geometry transform: everything, or everything but proxies.
 */
using System.Runtime.CompilerServices;

namespace SitePlanner.Viewport.Operations
{
    public enum GeometryTransformRange
    {
        All,
        NoProxy
    }
}
