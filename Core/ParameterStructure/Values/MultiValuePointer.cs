using ParameterStructure.Users;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace ParameterStructure.Values
{
    /// <summary>
    /// Points to an address inside a <see cref="MultiValue"/> and reads the value stored there. A parameter that holds
    /// a pointer takes its value from <see cref="GetValue"/>.
    /// 
    /// Each coordinate of the address (for example X, Y and Z of a table) can be shifted by an offset parameter in the
    /// component of the <see cref="TargetParameter"/>. The offset parameters are named
    /// <c>{target parameter name}.Offset{axis}</c> and are created by <see cref="CreateValuePointerParameters(User)"/>;
    /// when they exist, <see cref="GetValue"/> adds their current values to the pointer's own coordinates.
    /// </summary>
    public abstract class MultiValuePointer
    {
        /// <summary>
        /// Format of the offset parameter names: {0} is the name of the target parameter, {1} the axis
        /// </summary>
        public const string OffsetParameterNameFormat = "{0}.Offset{1}";

        /// <summary>
        /// The field this pointer points into
        /// </summary>
        public MultiValue ValueField { get; }

        /// <summary>
        /// The parameter whose value is read through this pointer. Offset parameters are looked up in its component.
        /// </summary>
        public ParameterType TargetParameter
        {
            get { return this.targetParameter; }
            set
            {
                if (this.targetParameter != value)
                {
                    this.DetachOffsetParameters();
                    this.targetParameter = value;
                    if (this.valueChangedHandlers != null)
                        this.AttachOffsetParameters();
                }
            }
        }
        private ParameterType targetParameter;

        /// <summary>
        /// The names of the address coordinates, in the order in which <see cref="GetValue(double[])"/> expects the offsets
        /// </summary>
        public abstract IReadOnlyList<string> OffsetAxes { get; }

        /// <summary>
        /// Raised when the value read through this pointer may have changed: when the pointer moves, when the data of
        /// the field changes, or when an offset parameter changes.
        /// </summary>
        public event EventHandler ValueChanged
        {
            add
            {
                // The pointer listens to its field and offset parameters only while somebody listens to the pointer,
                // so an unused pointer keeps no handler in the field.
                if (this.valueChangedHandlers == null)
                {
                    this.ValueField.ValueChanged += this.ValueField_ValueChanged;
                    this.AttachOffsetParameters();
                }
                this.valueChangedHandlers += value;
            }
            remove
            {
                this.valueChangedHandlers -= value;
                if (this.valueChangedHandlers == null)
                {
                    this.ValueField.ValueChanged -= this.ValueField_ValueChanged;
                    this.DetachOffsetParameters();
                }
            }
        }
        private EventHandler valueChangedHandlers;
        private List<ParameterType> attachedOffsetParameters = new List<ParameterType>();

        /// <summary>
        /// Initializes the pointer
        /// </summary>
        /// <param name="valueField">The field to point into</param>
        protected MultiValuePointer(MultiValue valueField)
        {
            if (valueField == null)
                throw new ArgumentNullException(nameof(valueField));
            this.ValueField = valueField;
        }

        /// <summary>
        /// Reads the value at the address of the pointer, shifted by the offset parameters when they exist
        /// </summary>
        /// <returns>The value at the address; NaN when the address lies outside of the field</returns>
        public double GetValue()
        {
            return this.GetValue(this.GetOffsets());
        }

        /// <summary>
        /// Reads the value at the address of the pointer shifted by the given offsets
        /// </summary>
        /// <param name="offsets">One offset per entry of <see cref="OffsetAxes"/></param>
        /// <returns>The value at the shifted address; NaN when the address lies outside of the field</returns>
        public abstract double GetValue(double[] offsets);

        /// <summary>
        /// Returns true when the other pointer points to the same address of the same field
        /// </summary>
        /// <param name="other">The pointer to compare with</param>
        public abstract bool IsSamePointer(MultiValuePointer other);

        /// <summary>
        /// Returns the name of the offset parameter for the given axis
        /// </summary>
        /// <param name="axis">The axis (an entry of <see cref="OffsetAxes"/>)</param>
        /// <returns>The parameter name</returns>
        public string GetOffsetParameterName(string axis)
        {
            if (this.TargetParameter == null)
                throw new InvalidOperationException("The pointer is not assigned to a parameter");
            return string.Format(OffsetParameterNameFormat, this.TargetParameter.Name, axis);
        }

        /// <summary>
        /// Creates one offset parameter per address coordinate in the component of the target parameter. Offset
        /// parameters that already exist are kept. The new parameters start at 0, so the value read does not change.
        /// </summary>
        /// <param name="user">The user creating the parameters; its role is recorded as the writing role</param>
        public void CreateValuePointerParameters(User user)
        {
            if (user == null)
                throw new ArgumentNullException(nameof(user));
            if (this.TargetParameter == null || this.TargetParameter.Component == null)
                throw new InvalidOperationException("The pointer is not assigned to a parameter inside a component");

            var component = this.TargetParameter.Component;
            for (int i = 0; i < this.OffsetAxes.Count; i++)
            {
                var name = this.GetOffsetParameterName(this.OffsetAxes[i]);
                if (this.FindParameter(name) == null)
                {
                    var offset = new ParameterType(name, this.GetOffsetUnit(i), 0.0, ParameterStructure.Parameter.ParameterOperations.All);
                    ParameterStructure.Algorithms.Component.ComponentParameters.AddParameter(component, offset, user.Role);
                }
            }

            if (this.valueChangedHandlers != null)
            {
                this.DetachOffsetParameters();
                this.AttachOffsetParameters();
            }
        }

        /// <summary>
        /// The unit of the offset parameter of the given axis
        /// </summary>
        /// <param name="axisIndex">Index into <see cref="OffsetAxes"/></param>
        /// <returns>The unit</returns>
        protected abstract string GetOffsetUnit(int axisIndex);

        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event
        /// </summary>
        protected void NotifyValueChanged()
        {
            this.valueChangedHandlers?.Invoke(this, EventArgs.Empty);
        }

        private double[] GetOffsets()
        {
            var offsets = new double[this.OffsetAxes.Count];
            if (this.TargetParameter == null || this.TargetParameter.Component == null)
                return offsets;

            for (int i = 0; i < offsets.Length; i++)
            {
                var parameter = this.FindParameter(this.GetOffsetParameterName(this.OffsetAxes[i]));
                if (parameter != null && !double.IsNaN(parameter.ValueCurrent))
                    offsets[i] = parameter.ValueCurrent;
            }
            return offsets;
        }

        private ParameterType FindParameter(string name)
        {
            var component = this.TargetParameter?.Component;
            if (component == null)
                return null;
            return component.ContainedParameters.Values.FirstOrDefault(x => x != null && x.Name == name);
        }

        private void AttachOffsetParameters()
        {
            if (this.TargetParameter == null || this.TargetParameter.Component == null)
                return;
            foreach (var axis in this.OffsetAxes)
            {
                var parameter = this.FindParameter(this.GetOffsetParameterName(axis));
                if (parameter != null && !this.attachedOffsetParameters.Contains(parameter))
                {
                    parameter.PropertyChanged += this.OffsetParameter_PropertyChanged;
                    this.attachedOffsetParameters.Add(parameter);
                }
            }
        }

        private void DetachOffsetParameters()
        {
            foreach (var parameter in this.attachedOffsetParameters)
                parameter.PropertyChanged -= this.OffsetParameter_PropertyChanged;
            this.attachedOffsetParameters.Clear();
        }

        private void OffsetParameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ParameterType.ValueCurrent))
                this.NotifyValueChanged();
        }

        private void ValueField_ValueChanged(object sender, EventArgs e)
        {
            this.NotifyValueChanged();
        }
    }
}
