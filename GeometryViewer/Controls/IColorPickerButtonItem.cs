using GeometryViewer.Model;
using SIMULTAN.Util.UndoRedo;

namespace GeometryViewer.Controls
{
    /// <summary>
    /// An item which can be managed by the <see cref="ColorPickerButton"/>
    /// </summary>
    public interface IColorPickerButtonItem
    {
        /// <summary>
        /// The color of the item.
        /// This is used for PropertyChanged triggering, and undo command creation
        /// </summary>
        DerivedColor Color { get; }

        /// <summary>
        /// Creates an <see cref="IUndoItem"/> for changing the color of this item, but will not change the color itself.
        /// </summary>
        /// <param name="color">The new color value</param>
        /// <returns>A <see cref="IUndoItem"/> which changes the color of this object. The color is not actually changed</returns>
        IUndoItem ChangeColor(DerivedColor color);
    }
}
