// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: arguments of the callback that gives the contents of a
// loaded layout their models.
using System.ComponentModel;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    /// <summary>
    /// Raised for every content of a layout being loaded: the handler sets <see cref="Content"/> to the model the
    /// content shows; Cancel (or a null Content) leaves the content out of the loaded layout.
    /// </summary>
    public class LayoutSerializationCallbackEventArgs : CancelEventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model)
        {
            this.Model = model;
        }

        /// <summary>The loaded content (with its ContentId and Title)</summary>
        public LayoutContent Model { get; }

        /// <summary>The model to show in the content</summary>
        public object Content { get; set; }
    }
}
