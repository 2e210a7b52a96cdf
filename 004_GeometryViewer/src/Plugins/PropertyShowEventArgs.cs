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
        /// The objects whose properties are shown
        /// </summary>
        public IEnumerable<object> Items { get; }

        /// <summary>
        /// The additional property view models supplied by the handlers
        /// </summary>
        public List<object> Properties { get; }

        /// <summary>
        /// Creates new arguments
        /// </summary>
        /// <param name="items">The objects whose properties are shown</param>
        public PropertyShowEventArgs(IEnumerable<object> items)
        {
            this.Items = items;
            this.Properties = new List<object>();
        }
    }
}
