using System;
using System.ComponentModel;

namespace SIMULTAN.UI.Controls.PropertyEditor
{
    /// <summary>
    /// Objects that wrap another object for the property editor. Property descriptors read and write the wrapped object.
    /// </summary>
    public interface IPropertyValueWrapper
    {
        /// <summary>
        /// The wrapped object
        /// </summary>
        object WrappedValue { get; }
    }

    /// <summary>
    /// A property descriptor that wraps another descriptor and lets derived classes change some of its answers
    /// (e.g. <see cref="IsReadOnly"/> or <see cref="PropertyDescriptor.Attributes"/>). All other calls go to the wrapped descriptor.
    /// </summary>
    public abstract class BaseModifierPropertyDescriptor : PropertyDescriptor, IDisposable
    {
        /// <summary>
        /// The wrapped descriptor
        /// </summary>
        public PropertyDescriptor ParentDescriptor { get; }

        public BaseModifierPropertyDescriptor(PropertyDescriptor parentDescriptor) : base(parentDescriptor)
        {
            this.ParentDescriptor = parentDescriptor ?? throw new ArgumentNullException(nameof(parentDescriptor));
        }

        /// <summary>
        /// Returns the object the wrapped descriptor works on: wrappers are replaced by the object they wrap
        /// </summary>
        /// <param name="component">The component passed to the descriptor</param>
        /// <returns>The object for the wrapped descriptor</returns>
        protected static object Unwrap(object component)
        {
            while (component is IPropertyValueWrapper wrapper)
                component = wrapper.WrappedValue;
            return component;
        }

        /// <inheritdoc />
        public override Type ComponentType => this.ParentDescriptor.ComponentType;
        /// <inheritdoc />
        public override bool IsReadOnly => this.ParentDescriptor.IsReadOnly;
        /// <inheritdoc />
        public override Type PropertyType => this.ParentDescriptor.PropertyType;
        /// <inheritdoc />
        public override bool CanResetValue(object component) => this.ParentDescriptor.CanResetValue(Unwrap(component));
        /// <inheritdoc />
        public override object GetValue(object component) => this.ParentDescriptor.GetValue(Unwrap(component));
        /// <inheritdoc />
        public override void ResetValue(object component) => this.ParentDescriptor.ResetValue(Unwrap(component));
        /// <inheritdoc />
        public override void SetValue(object component, object value) => this.ParentDescriptor.SetValue(Unwrap(component), value);
        /// <inheritdoc />
        public override bool ShouldSerializeValue(object component) => this.ParentDescriptor.ShouldSerializeValue(Unwrap(component));
        /// <inheritdoc />
        public override void AddValueChanged(object component, EventHandler handler) => this.ParentDescriptor.AddValueChanged(Unwrap(component), handler);
        /// <inheritdoc />
        public override void RemoveValueChanged(object component, EventHandler handler) => this.ParentDescriptor.RemoveValueChanged(Unwrap(component), handler);
        /// <inheritdoc />
        public override bool SupportsChangeEvents => this.ParentDescriptor.SupportsChangeEvents;

        #region Dispose

        /// <summary>
        /// Returns true when <see cref="Dispose(bool)"/> has run on this instance
        /// </summary>
        protected bool IsDisposed { get; private set; } = false;

        /// <summary>
        /// Releases the resources of the descriptor. Overrides detach their event handlers and call the base method last.
        /// </summary>
        /// <param name="isDisposing">True when called from <see cref="Dispose()"/></param>
        protected virtual void Dispose(bool isDisposing)
        {
            this.IsDisposed = true;
        }

        /// <summary>
        /// Disposes the descriptor
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }

        #endregion
    }

    /// <summary>
    /// A descriptor that makes a property read-only
    /// </summary>
    public class ReadOnlyPropertyDescriptor : BaseModifierPropertyDescriptor
    {
        public ReadOnlyPropertyDescriptor(PropertyDescriptor parentDescriptor) : base(parentDescriptor) { }

        /// <inheritdoc />
        public override bool IsReadOnly => true;
    }
}
