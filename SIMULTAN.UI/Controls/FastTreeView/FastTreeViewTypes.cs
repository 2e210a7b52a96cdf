using System;
using System.Collections;

namespace SIMULTAN.UI.Controls.FastTreeView
{
    /// <summary>
    /// View model of an item in a <see cref="FastTreeView"/>
    /// </summary>
    public interface IFastTreeViewVM
    {
        /// <summary>
        /// Gets or sets whether the item is selected
        /// </summary>
        bool IsSelected { get; set; }
        /// <summary>
        /// Gets or sets whether the children of the item are shown
        /// </summary>
        bool IsExpanded { get; set; }
        /// <summary>
        /// The children that are shown, or null when the item has none
        /// </summary>
        IEnumerable Children { get; }
    }

    /// <summary>
    /// Tells how the selection of a <see cref="FastTreeView"/> has changed
    /// </summary>
    public enum MultiSelectionChangedReason
    {
        /// <summary>
        /// The selection changed while the mouse button is still pressed (e.g. at the start of a drag).
        /// A final notification with another reason may follow when the button is released
        /// (see <see cref="MultiSelectionChangedEventArgs.ResendOnMouseUp"/>).
        /// </summary>
        None,
        /// <summary>
        /// The selection has been changed by the user with the keyboard
        /// </summary>
        Keyboard,
        /// <summary>
        /// The selection has been changed by a mouse click that is finished
        /// </summary>
        Mouse,
        /// <summary>
        /// The selection has been changed otherwise (e.g. by code)
        /// </summary>
        Other,
    }

    /// <summary>
    /// Event arguments of <see cref="FastTreeView.MultiSelectionChanged"/>
    /// </summary>
    public class MultiSelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// How the selection has changed
        /// </summary>
        public MultiSelectionChangedReason Reason { get; }

        /// <summary>
        /// Set by a handler to get the event again (with reason <see cref="MultiSelectionChangedReason.Mouse"/>) once
        /// the mouse button is released. Only used when <see cref="Reason"/> is <see cref="MultiSelectionChangedReason.None"/>.
        /// </summary>
        public bool ResendOnMouseUp { get; set; } = false;

        public MultiSelectionChangedEventArgs(MultiSelectionChangedReason reason)
        {
            this.Reason = reason;
        }
    }
}
