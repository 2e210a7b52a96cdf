using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SIMULTAN.UI.Controls.PropertyEditor
{
    /// <summary>
    /// Wraps an object for the property editor. The properties of the object are passed through a factory that can
    /// replace their descriptors (e.g. to make some of them read-only). Property changes of the object are forwarded.
    /// Disposing the wrapper disposes the descriptors it has created and the wrapped object.
    /// </summary>
    public class PropertyEditorTypeDescriptor<T> : CustomTypeDescriptor, IPropertyValueWrapper, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The wrapped object
        /// </summary>
        public T Value { get; }

        /// <inheritdoc />
        public object WrappedValue => this.Value;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;

        private Func<PropertyDescriptor, T, PropertyDescriptor> descriptorFactory;
        private PropertyDescriptorCollection properties = null;
        private bool isDisposed = false;

        /// <param name="descriptorFactory">Creates the descriptor that is shown for a property of the object (arguments: the
        /// original descriptor and the object). May be null to show the original descriptors.</param>
        public PropertyEditorTypeDescriptor(T value, Func<PropertyDescriptor, T, PropertyDescriptor> descriptorFactory)
            : base(TypeDescriptor.GetProvider(value).GetTypeDescriptor(value))
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));

            this.Value = value;
            this.descriptorFactory = descriptorFactory;

            if (value is INotifyPropertyChanged npc)
                npc.PropertyChanged += this.Value_PropertyChanged;
        }

        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        /// <inheritdoc />
        public override PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        /// <inheritdoc />
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            if (this.properties == null)
            {
                var original = attributes == null ? TypeDescriptor.GetProperties(this.Value) : TypeDescriptor.GetProperties(this.Value, attributes);
                var result = new List<PropertyDescriptor>();
                foreach (PropertyDescriptor prop in original)
                {
                    var descriptor = this.descriptorFactory != null ? this.descriptorFactory(prop, this.Value) : prop;
                    result.Add(descriptor ?? prop);
                }
                this.properties = new PropertyDescriptorCollection(result.ToArray(), true);
            }
            return this.properties;
        }

        /// <inheritdoc />
        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this.Value;
        }

        /// <summary>
        /// Detaches from the wrapped object and disposes the created descriptors and the wrapped object
        /// </summary>
        public void Dispose()
        {
            if (this.isDisposed)
                return;
            this.isDisposed = true;

            if (this.Value is INotifyPropertyChanged npc)
                npc.PropertyChanged -= this.Value_PropertyChanged;

            if (this.properties != null)
            {
                foreach (var disp in this.properties.OfType<IDisposable>())
                    disp.Dispose();
            }

            if (this.Value is IDisposable valueDisp)
                valueDisp.Dispose();
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.Value.ToString();
        }
    }

    /// <summary>
    /// Wraps an object for the property editor and shows all its properties read-only
    /// </summary>
    public class ReadonlyTypeDescriptor<T> : PropertyEditorTypeDescriptor<T>
    {
        public ReadonlyTypeDescriptor(T value)
            : base(value, (prop, val) => new ReadOnlyPropertyDescriptor(prop)) { }
    }
}
