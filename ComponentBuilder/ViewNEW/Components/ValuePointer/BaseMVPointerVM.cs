using ComponentBuilder.ViewNEW.Components.Parameters;
using ParameterStructure.Values;
using System;
using System.ComponentModel;
using System.Globalization;

namespace ComponentBuilder.ViewNEW.Components.ValuePointer
{
    /// <summary>
    /// Base clas for ValuePointer ViewModels
    /// </summary>
    public abstract class BaseMVPointerVM : IDisposable
    {
        /// <summary>
        /// True, if <see cref="Dispose"/> has already been called, False otherwise
        /// </summary>
        protected bool IsDisposed { get; private set; }

        /// <summary>
        /// Opens the dialog to edit this pointer
        /// </summary>
        /// <param name="multiValue">The multi value</param>
        /// <param name="initialPointer">The pointer to edit</param>
        /// <param name="targets">The parameter value to change</param>
        public abstract void Edit(MultiValue multiValue, MultiValuePointer initialPointer, System.Collections.Generic.IEnumerable<ParameterValuePropertyVM> targets);

        /// <summary>
        /// Disposes this object
        /// </summary>
        public void Dispose()
        {
            // Calls Dispose(true). There is no finalizer and no call to GC.SuppressFinalize.
            Dispose(true);
        }

        /// <summary>
        /// Disposes this object
        /// </summary>
        /// <param name="isDisposing">Indicates whether this function is called by the disposer or the dectructor</param>
        protected virtual void Dispose(bool isDisposing)
        {
            // Derived overrides check IsDisposed before calling this base method, so they
            // unsubscribe only on the first Dispose call.
            IsDisposed = true;
        }
    }

    /// <summary>
    /// Base clas for ValuePointer ViewModels
    /// </summary>
    /// <typeparam name="T">The type of the underlying value pointer</typeparam>
    public abstract class BaseMVPointerVM<T> : BaseMVPointerVM, INotifyPropertyChanged where T : MultiValuePointer
    {
        /// <summary>
        /// Occurs when a property on this object is changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies the <see cref="PropertyChanged"/> event
        /// </summary>
        /// <param name="prop">The property to notify</param>
        protected void NotifyPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// The display text for the pointer
        /// </summary>
        public abstract string PointerText { get; }

        /// <summary>
        /// The display name of the <see cref="MultiValue"/>
        /// </summary>
        public string MultiValueName => Pointer.ValueField.Name;

        /// <summary>
        /// The <see cref="MultiValueType"/> of the <see cref="MultiValuePointer.ValueField"/>
        /// </summary>
        public MultiValueType MVType => Pointer.ValueField.MVType;

        /// <summary>
        /// The underlying pointer
        /// </summary>
        protected T Pointer { get; private set; }

        /// <summary>
        /// Creates a new <see cref="BaseMVPointerVM{T}"/>
        /// </summary>
        /// <param name="pointer">The underlying <see cref="MultiValue"/> pointer</param>
        public BaseMVPointerVM(T pointer)
        {
            // The null check must come first, because the next lines subscribe to the pointer's
            // value field.
            if (pointer == null)
                throw new ArgumentNullException(string.Format(CultureInfo.InvariantCulture, "{0} may not be null", nameof(pointer)));
            this.Pointer = pointer;

            // This subscription keeps this view model reachable from the value field until Dispose
            // removes it.
            this.Pointer.ValueField.PropertyChanged += ValueField_PropertyChanged;
        }

        private void ValueField_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Name change is forwarded, because MultiValueName is the only property that
            // depends on the value field.
            if (e.PropertyName == nameof(Pointer.ValueField.Name))
            {
                this.NotifyPropertyChanged(nameof(this.MultiValueName));
            }
        }

        /// <summary>
        /// Disposes this object
        /// </summary>
        /// <param name="isDisposing">Indicates whether this function is called by the disposer or the dectructor</param>
        protected override void Dispose(bool isDisposing)
        {
            // Checked before base.Dispose sets IsDisposed, so a second Dispose does not
            // unsubscribe twice.
            if (!this.IsDisposed)
            {
                this.Pointer.ValueField.PropertyChanged -= this.ValueField_PropertyChanged;
            }

            base.Dispose(isDisposing);
        }
    }
}
