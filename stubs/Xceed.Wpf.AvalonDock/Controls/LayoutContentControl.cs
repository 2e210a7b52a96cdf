// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the controls that host the view of a document or
// anchorable.
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// Hosts the view of a <see cref="LayoutContent"/>: shows its Content. A click or keyboard focus inside activates
    /// the content. The host is made once per content, so the view survives tab switches.
    /// </summary>
    public class LayoutContentControl : ContentControl
    {
        internal LayoutContentControl(LayoutContent model)
        {
            this.Model = model;
            this.Focusable = false;
        }

        internal LayoutContent Model { get; }

        /// <summary>The item standing for the content</summary>
        public LayoutItem LayoutItem { get; internal set; }

        /// <summary>
        /// Activates the content on a click inside
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            this.Model.IsActive = true;
            base.OnPreviewMouseDown(e);
        }

        /// <summary>
        /// Activates the content when the keyboard focus moves inside
        /// </summary>
        protected override void OnPreviewGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            this.Model.IsActive = true;
            base.OnPreviewGotKeyboardFocus(e);
        }
    }

    /// <summary>
    /// Hosts the view of a <see cref="LayoutDocument"/>
    /// </summary>
    public class LayoutDocumentControl : LayoutContentControl
    {
        public LayoutDocumentControl(LayoutContent model) : base(model)
        {
        }
    }
}
