using GeometryViewer.Controls;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;

namespace GeometryViewer.View.PropertyEditor
{
    /// <summary>
    /// Colour entry for one geometry; <see cref="ChangeColor"/> returns the change as an undo item,
    /// <see cref="SelectedColor"/> registers it with the undo manager.
    /// </summary>
    public class DerivedColorPropertyVM : IColorPickerButtonItem
    {
        private BaseGeometry owner;
        private UndoRedoManager undoManager;

        public DerivedColor Color { get; }
        public DerivedColorPropertyVM(BaseGeometry owner, UndoRedoManager undoManager)
        {
            this.owner = owner;
            this.undoManager = undoManager;
            // Reads the owner's colour once, when the view model is created.
            this.Color = owner.Color;
        }

        /// <summary>
        /// The shown colour; setting it gives the geometry this colour as its own (no longer the layer's)
        /// </summary>
        public System.Windows.Media.Color SelectedColor
        {
            get => Color.Color;
            set => undoManager.Register(ChangeColor(new DerivedColor(Color) { Color = value, IsFromParent = false }));
        }

        public IUndoItem ChangeColor(DerivedColor color)
        {
            // The returned item sets the Color property by name once it is run through the undo
            // system.
            return new PropertyUndoItem(owner, nameof(BaseGeometry.Color), color);
        }
    }
}
