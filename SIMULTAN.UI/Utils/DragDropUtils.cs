using System.Diagnostics;
using System.Windows;

namespace SIMULTAN.UI.Utils
{
    /// <summary>
    /// Helpers for drag and drop inside the application
    /// </summary>
    public static class DragDropUtils
    {
        /// <summary>
        /// The data format that marks data dragged inside this process. Its value is the id of the process.
        /// </summary>
        public const string LocalDragFormat = "SIMULTAN.UI.LocalDrag";

        /// <summary>
        /// Starts a drag operation whose data is marked as coming from this application
        /// </summary>
        /// <param name="source">The element the drag starts at</param>
        /// <param name="data">The data, or a <see cref="IDataObject"/></param>
        public static DragDropEffects DoDragDropLocal(DependencyObject source, object data, DragDropEffects allowedEffects)
        {
            var dataObject = data as IDataObject ?? new DataObject(data);
            dataObject.SetData(LocalDragFormat, Process.GetCurrentProcess().Id);
            return DragDrop.DoDragDrop(source, dataObject, allowedEffects);
        }

        /// <summary>
        /// Returns true when the data was dragged with <see cref="DoDragDropLocal"/> inside this process
        /// </summary>
        /// <param name="data">The dragged data</param>
        public static bool IsFromCurrentApplication(IDataObject data)
        {
            if (data == null || !data.GetDataPresent(LocalDragFormat))
                return false;
            return data.GetData(LocalDragFormat) is int id && id == Process.GetCurrentProcess().Id;
        }

        /// <summary>
        /// Chooses the effect of a drop: the effect the modifier keys ask for (Ctrl: copy, Shift: move, Ctrl+Shift or Alt: link)
        /// when the target and the source allow it, otherwise the first allowed effect of move, copy and link.
        /// </summary>
        /// <param name="targetEffects">The effects the drop target accepts</param>
        /// <param name="args">The drag event</param>
        /// <returns>The effect, or <see cref="DragDropEffects.None"/></returns>
        public static DragDropEffects FindBestEffect(DragDropEffects targetEffects, DragEventArgs args)
        {
            var possible = targetEffects & args.AllowedEffects;
            var keys = args.KeyStates;
            bool ctrl = keys.HasFlag(DragDropKeyStates.ControlKey);
            bool shift = keys.HasFlag(DragDropKeyStates.ShiftKey);
            bool alt = keys.HasFlag(DragDropKeyStates.AltKey);

            DragDropEffects wanted = DragDropEffects.None;
            if (alt || (ctrl && shift))
                wanted = DragDropEffects.Link;
            else if (ctrl)
                wanted = DragDropEffects.Copy;
            else if (shift)
                wanted = DragDropEffects.Move;

            if (wanted != DragDropEffects.None && possible.HasFlag(wanted))
                return wanted;

            foreach (var effect in new[] { DragDropEffects.Move, DragDropEffects.Copy, DragDropEffects.Link })
            {
                if (possible.HasFlag(effect))
                    return effect;
            }
            return DragDropEffects.None;
        }
    }
}
