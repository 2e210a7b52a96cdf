using System.ComponentModel;
using System.Reflection;
using System.Windows.Media;

namespace GeometryViewer.Model
{
    /// <summary>
    /// A color that is either set locally or taken over from a parent object (e.g. the layer of a geometry).
    /// The parent exposes its own <see cref="DerivedColor"/> through the property named <see cref="PropertyName"/>.
    /// One instance may be shared by several owners.
    /// </summary>
    public class DerivedColor : INotifyPropertyChanged
    {
        private Color localColor;
        private bool isFromParent;
        private DerivedColor parentColor;
        private bool isHooked;
        private PropertyChangedEventHandler propertyChanged;

        /// <summary>
        /// Raised when a property changes. The parent is only observed while this event has handlers, so a color that nobody
        /// observes can be collected even though its parent lives on.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                propertyChanged += value;
                if (!isHooked && propertyChanged != null)
                    Hook();
            }
            remove
            {
                propertyChanged -= value;
                if (isHooked && propertyChanged == null)
                    Unhook();
            }
        }

        /// <summary>
        /// The object the color is taken from when <see cref="IsFromParent"/> is true (null when there is none)
        /// </summary>
        public object Parent { get; }

        /// <summary>
        /// The name of the parent's property that holds the parent's <see cref="DerivedColor"/>
        /// </summary>
        public string PropertyName { get; }

        /// <summary>
        /// The color stored in this object, independent of the parent
        /// </summary>
        public Color LocalColor
        {
            get { return localColor; }
            set
            {
                if (localColor != value)
                {
                    localColor = value;
                    NotifyPropertyChanged(nameof(LocalColor));
                    if (!IsFromParentEffective)
                        NotifyPropertyChanged(nameof(Color));
                }
            }
        }

        /// <summary>
        /// True when the color is taken from the parent. Has no effect when there is no parent.
        /// </summary>
        public bool IsFromParent
        {
            get { return isFromParent; }
            set
            {
                if (isFromParent != value)
                {
                    isFromParent = value;
                    NotifyPropertyChanged(nameof(IsFromParent));
                    NotifyPropertyChanged(nameof(Color));
                }
            }
        }

        /// <summary>
        /// The effective color: the parent's color when <see cref="IsFromParent"/> is set and a parent exists, otherwise
        /// <see cref="LocalColor"/>. Setting it sets <see cref="LocalColor"/>.
        /// </summary>
        public Color Color
        {
            get
            {
                if (isFromParent)
                {
                    var pc = isHooked ? parentColor : LookupParentColor();
                    if (pc != null)
                        return pc.Color;
                }
                return localColor;
            }
            set { LocalColor = value; }
        }

        private bool IsFromParentEffective => isFromParent && (isHooked ? parentColor : LookupParentColor()) != null;

        /// <summary>
        /// Creates a local color without parent
        /// </summary>
        public DerivedColor(Color color)
        {
            this.localColor = color;
            this.isFromParent = false;
        }

        /// <summary>
        /// Creates a copy of another derived color (same local color, parent and <see cref="IsFromParent"/> flag)
        /// </summary>
        /// <param name="original">The color to copy</param>
        public DerivedColor(DerivedColor original) : this(original.LocalColor, original.Parent, original.PropertyName)
        {
            this.isFromParent = original.IsFromParent;
        }

        /// <summary>
        /// Creates a color that follows the color stored in the property <paramref name="propertyName"/> of
        /// <paramref name="parent"/>. <see cref="IsFromParent"/> starts as true.
        /// </summary>
        /// <param name="color">The local color</param>
        /// <param name="parent">The parent object</param>
        /// <param name="propertyName">Name of the parent's property of type <see cref="DerivedColor"/></param>
        public DerivedColor(Color color, object parent, string propertyName)
        {
            this.localColor = color;
            this.Parent = parent;
            this.PropertyName = propertyName;
            this.isFromParent = parent != null;
        }

        private DerivedColor LookupParentColor()
        {
            if (this.Parent == null || this.PropertyName == null)
                return null;
            var prop = this.Parent.GetType().GetProperty(this.PropertyName, BindingFlags.Public | BindingFlags.Instance);
            var result = prop?.GetValue(this.Parent) as DerivedColor;
            // A color that is its own parent would never end the lookup
            return result == this ? null : result;
        }

        private void Hook()
        {
            isHooked = true;
            if (this.Parent is INotifyPropertyChanged npc)
                npc.PropertyChanged += Parent_PropertyChanged;
            HookParentColor();
        }

        private void Unhook()
        {
            isHooked = false;
            if (this.Parent is INotifyPropertyChanged npc)
                npc.PropertyChanged -= Parent_PropertyChanged;
            if (this.parentColor != null)
                this.parentColor.PropertyChanged -= ParentColor_PropertyChanged;
            this.parentColor = null;
        }

        private void HookParentColor()
        {
            if (this.parentColor != null)
                this.parentColor.PropertyChanged -= ParentColor_PropertyChanged;

            this.parentColor = LookupParentColor();
            if (this.parentColor != null)
                this.parentColor.PropertyChanged += ParentColor_PropertyChanged;
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == this.PropertyName)
            {
                HookParentColor();
                if (isFromParent)
                    NotifyPropertyChanged(nameof(Color));
            }
        }

        private void ParentColor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Color) && isFromParent)
                NotifyPropertyChanged(nameof(Color));
        }

        private void NotifyPropertyChanged(string prop)
        {
            propertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
    }
}
