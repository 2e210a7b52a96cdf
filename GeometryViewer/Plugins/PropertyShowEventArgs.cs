using System;
using System.Collections.Generic;

namespace GeometryViewer.Plugins
{
    /// <summary>
    /// Arguments of the <see cref="IPropertyViewerVM.PropertyShowing"/> event. Handlers add the view models of
    /// the additional properties to <see cref="Properties"/>
    /// </summary>
    public class PropertyShowEventArgs : EventArgs
    {
        /// <summary>
        /// The additional property view models supplied by the handlers
        /// </summary>
        public List<object> Properties { get; } = new List<object>();
    }
}
