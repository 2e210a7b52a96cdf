using GeometryViewer.Controls;
using GeometryViewer.Model;
using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;

namespace GeometryViewer.View.PropertyEditor
{
    /// <summary>
    /// Colour entry for one geometry; the change is returned as an undo item rather than applied
    /// here.
    /// </summary>
    public class DerivedColorPropertyVM : IColorPickerButtonItem
    {
        private BaseGeometry owner;

        public DerivedColor Color { get; }
        public DerivedColorPropertyVM(BaseGeometry owner)
        {
            this.owner = owner;
            // Reads the owner's colour once, when the view model is created.
            this.Color = owner.Color;
        }

        public IUndoItem ChangeColor(DerivedColor color)
        {
            // The returned item sets the Color property by name once it is run through the undo
            // system.
            return new PropertyUndoItem(owner, nameof(BaseGeometry.Color), color);
        }
    }
}
