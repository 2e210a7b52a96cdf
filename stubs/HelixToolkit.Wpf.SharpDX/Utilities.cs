// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: event data of render errors.
using System;

namespace HelixToolkit.Wpf.SharpDX.Utilities
{
    /// <summary>
    /// Carries an exception that happened while rendering.
    /// </summary>
    public class RelayExceptionEventArgs : EventArgs
    {
        public RelayExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public override string ToString()
        {
            return Exception != null ? Exception.ToString() : base.ToString();
        }
    }
}
