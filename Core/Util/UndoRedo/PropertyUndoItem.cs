using System;
using System.Reflection;

namespace SIMULTAN.Util.UndoRedo
{
    /// <summary>
    /// A step that sets a public property of an object. The old value is read when the step is executed.
    /// </summary>
    public class PropertyUndoItem : IUndoItem
    {
        private readonly object owner;
        private readonly PropertyInfo property;
        private readonly object newValue;
        private object oldValue;

        /// <summary>
        /// Creates the step
        /// </summary>
        /// <param name="owner">The object whose property is set</param>
        /// <param name="propertyName">Name of a public instance property with getter and setter</param>
        /// <param name="newValue">The value to set</param>
        public PropertyUndoItem(object owner, string propertyName, object newValue)
        {
            if (owner == null)
                throw new ArgumentNullException(nameof(owner));

            this.owner = owner;
            this.property = owner.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
            if (this.property == null || !this.property.CanRead || !this.property.CanWrite)
                throw new ArgumentException(string.Format("{0} has no readable and writable property {1}", owner.GetType().Name, propertyName),
                    nameof(propertyName));

            this.newValue = newValue;
        }

        /// <inheritdoc/>
        public UndoExecutionResult Execute()
        {
            this.oldValue = this.property.GetValue(this.owner);
            this.property.SetValue(this.owner, this.newValue);
            return UndoExecutionResult.Success;
        }

        /// <inheritdoc/>
        public void Undo()
        {
            this.property.SetValue(this.owner, this.oldValue);
        }

        /// <inheritdoc/>
        public void Redo()
        {
            this.property.SetValue(this.owner, this.newValue);
        }
    }
}
