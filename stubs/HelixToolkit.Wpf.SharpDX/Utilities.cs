// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: event data of render errors.
using System;

namespace HelixToolkit.Wpf.SharpDX.Utilities
{
    /// <summary>
    /// Data of a render error. The stand-in draws nothing, so none is raised.
    /// </summary>
    public class RelayExceptionEventArgs : EventArgs
    {
    }
}
