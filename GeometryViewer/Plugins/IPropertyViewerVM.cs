namespace GeometryViewer.Plugins
{
    /// <summary>
    /// A viewer model which can be used by a <see cref="PropertyViewer.GenericPropertyViewer"/>
    /// </summary>
    public interface IPropertyViewerVM
    {
        /// <summary>
        /// Triggered when new properties should be loaded from this viewer model.
        /// This should be set to specify additional properites.
        /// </summary>
        event PropertyShowEventHandler PropertyShowing;
    }

    /// <summary>
    /// Handler for PropertyShowing; subscribers receive the viewer model as sender and supply extra
    /// properties through the event arguments.
    /// </summary>
    public delegate void PropertyShowEventHandler(object sender, PropertyShowEventArgs args);
}
