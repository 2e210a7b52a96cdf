using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.PropertyEditor;
using System.Collections.Generic;

namespace SIMULTAN.UI.Services
{
    /// <summary>
    /// Handler of the <see cref="IAnchorablesService.ActiveDocumentChanged"/> event
    /// </summary>
    /// <param name="sender">The object that raised the event</param>
    /// <param name="document">The document that has become active</param>
    public delegate void ActiveDocumentChangedEventHandler(object sender, BaseDockWidgetVM document);

    /// <summary>
    /// Gives access to the docked tool widgets (anchorables) and documents of the main window
    /// </summary>
    public interface IAnchorablesService
    {
        /// <summary>
        /// Raised when a document becomes the active content
        /// </summary>
        event ActiveDocumentChangedEventHandler ActiveDocumentChanged;

        /// <summary>
        /// Returns all anchorables that are of type <typeparamref name="T"/> (or derived from it)
        /// </summary>
        /// <returns>A list of the matching anchorables</returns>
        List<T> GetAnchorablesByType<T>() where T : BaseDockWidgetVM;
    }

    /// <summary>
    /// Opens and finds editor widgets (documents)
    /// </summary>
    public interface IEditorWidgetService
    {
        /// <summary>
        /// Returns the editor that was opened under the given key
        /// </summary>
        /// <param name="key">The key under which the editor was opened</param>
        /// <returns>The editor, or null when no editor is open under this key</returns>
        BaseDockWidgetVM Find(object key);

        /// <summary>
        /// Opens a new editor under a key
        /// </summary>
        /// <param name="key">The key for <see cref="Find(object)"/></param>
        /// <param name="widget">The editor</param>
        void Open(object key, BaseDockWidgetVM widget);
    }

    /// <summary>
    /// Shows property groups in the property editor
    /// </summary>
    public interface IPropertyEditorService
    {
        /// <summary>
        /// The groups that are shown at the moment, or null when the editor is empty
        /// </summary>
        IReadOnlyCollection<PropertyItemsGroup> Items { get; }

        /// <summary>
        /// Removes all groups from the editor
        /// </summary>
        void ClearItems();

        /// <summary>
        /// Shows the given groups
        /// </summary>
        /// <param name="items">The groups to show</param>
        /// <param name="dispose">When true, the editor disposes the groups once they are replaced or cleared</param>
        void SetItems(IReadOnlyCollection<PropertyItemsGroup> items, bool dispose = true);
    }
}
