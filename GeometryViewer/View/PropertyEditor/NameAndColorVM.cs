using GeometryViewer.Model;

namespace GeometryViewer.View.PropertyEditor
{
    /// <summary>
    /// A name together with a color, shown read-only in the property editor (e.g. the layer of a geometry)
    /// </summary>
    public class NameAndColorVM
    {
        public string Name { get; }

        public DerivedColor Color { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        public NameAndColorVM(string name, DerivedColor color)
        {
            this.Name = name;
            this.Color = color;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Name;
        }
    }
}
