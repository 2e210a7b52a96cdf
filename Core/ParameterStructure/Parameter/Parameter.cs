using ParameterStructure.Component;
using ParameterStructure.EXCEL;
using ParameterStructure.Users;
using ParameterStructure.Values;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using ComponentType = ParameterStructure.Component.Component;

namespace ParameterStructure.Parameter
{
    /// <summary>
    /// A named value of a component: current value with limits and unit, an optional text value, a category, the
    /// direction in which the value flows and, optionally, a pointer into a value field that supplies the value.
    /// </summary>
    public class Parameter : PropertyChangedBase
    {
        private static long nextId = 0;

        /// <summary>
        /// Creates a new unique parameter id
        /// </summary>
        internal static long NewId()
        {
            return Interlocked.Increment(ref nextId);
        }

        /// <summary>
        /// Makes sure that ids created later are larger than the given (loaded) id
        /// </summary>
        /// <param name="usedId">An id in use</param>
        internal static void ReserveId(long usedId)
        {
            long current;
            while ((current = Interlocked.Read(ref nextId)) < usedId)
                Interlocked.CompareExchange(ref nextId, usedId, current);
        }

        #region Properties

        /// <summary>
        /// The id of the parameter, unique among all parameters. Components store their parameters under this id.
        /// </summary>
        [ExcelMappingProperty("CM_PROP_ID")]
        public long ID { get; internal set; }

        private string name;
        /// <summary>
        /// The name; calculations and references find parameters by name
        /// </summary>
        [ExcelMappingProperty("CM_PROP_PARAMETER_NAME")]
        public string Name
        {
            get { return this.name; }
            set
            {
                if (this.SetProperty(ref this.name, value))
                {
                    this.Component?.OnParameterNameChanged(this);
                    this.UpdateState();
                }
            }
        }

        private string unit;
        /// <summary>
        /// The unit of the value
        /// </summary>
        [ExcelMappingProperty("CM_PROP_PARAMETER_UNIT")]
        public string Unit
        {
            get { return this.unit; }
            set { this.SetProperty(ref this.unit, value); }
        }

        private Category category = Category.NoNe;
        /// <summary>
        /// The disciplines the parameter belongs to
        /// </summary>
        [ExcelMappingProperty("CM_PROP_PARAMETER_CATEGORY")]
        public Category Category
        {
            get { return this.category; }
            set { this.SetProperty(ref this.category, value); }
        }

        private InfoFlow propagation = InfoFlow.MIXED;
        /// <summary>
        /// The direction in which the value flows. A parameter with <see cref="InfoFlow.REF_IN"/> takes its value from the
        /// parameter of the same name in a referenced component.
        /// </summary>
        [ExcelMappingProperty("CM_PROP_PARAMETER_SOURCE")]
        public InfoFlow Propagation
        {
            get { return this.propagation; }
            set
            {
                if (this.SetProperty(ref this.propagation, value))
                {
                    this.Component?.OnParameterPropagationChanged(this);
                    this.UpdateState();
                }
            }
        }

        private double valueMin;
        /// <summary>
        /// The lower limit (inclusive)
        /// </summary>
        [ExcelMappingProperty("CM_PROP_PARAMETER_MINVALUE")]
        public double ValueMin
        {
            get { return this.valueMin; }
            set
            {
                if (this.SetProperty(ref this.valueMin, value))
                    this.UpdateState();
            }
        }

        private double valueMax;
        /// <summary>
        /// The upper limit (inclusive)
        /// </summary>
        [ExcelMappingProperty("CM_PROP_PARAMETER_MAXVALUE")]
        public double ValueMax
        {
            get { return this.valueMax; }
            set
            {
                if (this.SetProperty(ref this.valueMax, value))
                    this.UpdateState();
            }
        }

        private double valueCurrent;
        /// <summary>
        /// The current value. When a <see cref="MultiValuePointer"/> is set, the value follows the pointer.
        /// </summary>
        [ExcelMappingProperty("CM_PROP_PARAMETER_VALUE")]
        public double ValueCurrent
        {
            get { return this.valueCurrent; }
            set
            {
                if (this.SetProperty(ref this.valueCurrent, value))
                    this.UpdateState();
            }
        }

        private string textValue = string.Empty;
        /// <summary>
        /// A text value (or description) of the parameter
        /// </summary>
        [ExcelMappingProperty("CM_PROP_PARAMETER_TEXTVALUE")]
        public string TextValue
        {
            get { return this.textValue; }
            set { this.SetProperty(ref this.textValue, value); }
        }

        private MultiValuePointer multiValuePointer;
        /// <summary>
        /// Points into a value field. While set, <see cref="ValueCurrent"/> is the value read through the pointer and
        /// follows its changes. Setting null keeps the last value.
        /// </summary>
        public MultiValuePointer MultiValuePointer
        {
            get { return this.multiValuePointer; }
            set
            {
                if (this.multiValuePointer != value)
                {
                    if (this.multiValuePointer != null)
                    {
                        this.multiValuePointer.ValueChanged -= this.MultiValuePointer_ValueChanged;
                        if (this.multiValuePointer.TargetParameter == this)
                            this.multiValuePointer.TargetParameter = null;
                    }

                    this.multiValuePointer = value;

                    if (this.multiValuePointer != null)
                    {
                        this.multiValuePointer.TargetParameter = this;
                        this.multiValuePointer.ValueChanged += this.MultiValuePointer_ValueChanged;
                        this.ValueCurrent = this.multiValuePointer.GetValue();
                    }
                    this.NotifyPropertyChanged();
                }
            }
        }

        private ParameterOperations allowedOperations = ParameterOperations.All;
        /// <summary>
        /// What users may do with the parameter
        /// </summary>
        public ParameterOperations AllowedOperations
        {
            get { return this.allowedOperations; }
            set { this.SetProperty(ref this.allowedOperations, value); }
        }

        private ComponentType component;
        /// <summary>
        /// The component that contains the parameter; null for parameters of the parameter library
        /// </summary>
        public ComponentType Component
        {
            get { return this.component; }
            internal set
            {
                if (this.SetProperty(ref this.component, value))
                    this.UpdateState();
            }
        }

        private ParameterValidity state = ParameterValidity.Valid;
        /// <summary>
        /// The problems of the parameter. Recomputed whenever value, limits, name, propagation or the references of the
        /// component change.
        /// </summary>
        public ParameterValidity State
        {
            get { return this.state; }
            private set { this.SetProperty(ref this.state, value); }
        }

        /// <summary>
        /// True when the current value lies inside the limits (both inclusive)
        /// </summary>
        public bool IsWithinLimits
        {
            get { return this.ValueMin <= this.ValueCurrent && this.ValueCurrent <= this.ValueMax; }
        }

        #endregion

        #region Reserved names

        private static List<ParameterReservedNameRecord> reservedNames;
        /// <summary>
        /// The parameter names with a fixed meaning, in groups. A record without name starts a group.
        /// </summary>
        public static List<ParameterReservedNameRecord> RESERVED_NAMES
        {
            get
            {
                if (reservedNames == null)
                    reservedNames = ParameterReservedNameRecord.CreateReservedNames();
                return reservedNames;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a parameter without limits (the limits are <see cref="double.MinValue"/> and <see cref="double.MaxValue"/>)
        /// </summary>
        /// <param name="value">The current value</param>
        /// <param name="allowedOperations">What users may do with the parameter</param>
        public Parameter(string name, string unit, double value, ParameterOperations allowedOperations)
            : this(name, unit, value, double.MinValue, double.MaxValue, allowedOperations)
        { }

        /// <summary>
        /// Creates a parameter
        /// </summary>
        /// <param name="value">The current value</param>
        /// <param name="valueMin">The lower limit</param>
        /// <param name="valueMax">The upper limit</param>
        /// <param name="allowedOperations">What users may do with the parameter</param>
        public Parameter(string name, string unit, double value, double valueMin, double valueMax, ParameterOperations allowedOperations)
        {
            this.ID = NewId();
            this.name = name;
            this.unit = unit;
            this.valueCurrent = value;
            this.valueMin = valueMin;
            this.valueMax = valueMax;
            this.allowedOperations = allowedOperations;
            this.state = this.ComputeState();
        }

        /// <summary>
        /// Copies a parameter: name, unit, category, propagation, limits, value, text value and allowed operations. The
        /// copy gets a new id, belongs to no component and points into the same value field with a new pointer.
        /// </summary>
        /// <param name="original">The parameter to copy</param>
        public Parameter(Parameter original)
        {
            if (original == null)
                throw new ArgumentNullException(nameof(original));

            this.ID = NewId();
            this.name = original.name;
            this.unit = original.unit;
            this.category = original.category;
            this.propagation = original.propagation;
            this.valueMin = original.valueMin;
            this.valueMax = original.valueMax;
            this.valueCurrent = original.valueCurrent;
            this.textValue = original.textValue;
            this.allowedOperations = original.allowedOperations;
            if (original.multiValuePointer != null)
                this.MultiValuePointer = original.multiValuePointer.ValueField.CreateNewPointer(original.multiValuePointer);
            this.state = this.ComputeState();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns true when the user may access the component of the parameter in the given way. Parameters outside of
        /// components (the parameter library) are accessible to every user.
        /// </summary>
        /// <param name="access">The requested rights</param>
        public bool HasAccess(User user, ComponentAccessType access)
        {
            if (this.Component == null)
                return user != null;
            return this.Component.HasAccess(user, access);
        }

        /// <summary>
        /// Returns all calculations that read or write this parameter. Calculations may only use parameters of their
        /// own component and of its sub-components, so the component of the parameter and its parents are searched.
        /// </summary>
        /// <returns>The calculations, nearest component first</returns>
        public List<Calculation> GetReferencingCalculations()
        {
            var result = new List<Calculation>();
            var current = this.Component;
            while (current != null)
            {
                foreach (var calc in current.ContainedCalculations)
                {
                    if (calc.InputParams.Values.Contains(this) || calc.ReturnParams.Values.Contains(this))
                        result.Add(calc);
                }
                current = current.Parent;
            }
            return result;
        }

        /// <summary>
        /// Returns the parameter that supplies the value of this one: for <see cref="InfoFlow.REF_IN"/> the parameter of the
        /// same name in the first referenced component that has one (or null when there is none), otherwise the
        /// parameter itself.
        /// </summary>
        public Parameter GetReferencedParameter()
        {
            if (this.Propagation != InfoFlow.REF_IN)
                return this;
            if (this.Component == null)
                return null;
            return this.Component.FindReferencedParameter(this.Name);
        }

        /// <summary>
        /// Formats a value with a .NET format string, invariant culture. NaN gives "NaN", infinities give "+∞" and "-∞".
        /// </summary>
        /// <param name="format">A numeric format string such as "F2"</param>
        public static string ValueToString(double value, string format)
        {
            if (double.IsNaN(value))
                return "NaN";
            if (double.IsPositiveInfinity(value))
                return "+\u221E";
            if (double.IsNegativeInfinity(value))
                return "-\u221E";
            return value.ToString(format, CultureInfo.InvariantCulture);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} = {1} {2}", this.Name, ValueToString(this.ValueCurrent, "G"), this.Unit);
        }

        internal void UpdateState()
        {
            this.State = this.ComputeState();
        }

        private ParameterValidity ComputeState()
        {
            var result = ParameterValidity.Valid;

            if (string.IsNullOrEmpty(this.Name))
                result |= ParameterValidity.PARAM_STRUCT_EMPTY;
            if (double.IsNaN(this.ValueCurrent))
                result |= ParameterValidity.VALUE_NAN;
            else if (!this.IsWithinLimits)
                result |= ParameterValidity.VALUE_OUTOFRANGE;

            if (this.Component != null && !string.IsNullOrEmpty(this.Name))
            {
                bool duplicateInComponent = this.Component.ContainedParameters.Values.Any(x => x != this && x.Name == this.Name);
                var referenced = this.Component.FindReferencedParameter(this.Name);

                if (this.Propagation == InfoFlow.REF_IN)
                {
                    if (referenced == null)
                        result |= ParameterValidity.REF_NOT_FOUND;
                    if (duplicateInComponent)
                        result |= ParameterValidity.NAME_DUPLICATE;
                }
                else if (duplicateInComponent || referenced != null)
                    result |= ParameterValidity.NAME_DUPLICATE;
            }

            return result;
        }

        private void MultiValuePointer_ValueChanged(object sender, EventArgs e)
        {
            if (this.multiValuePointer != null)
                this.ValueCurrent = this.multiValuePointer.GetValue();
        }

        #endregion
    }

    /// <summary>
    /// Formatting of parameter values
    /// </summary>
    public static class ParameterValueExtensions
    {
        /// <summary>
        /// Formats a value, see <see cref="Parameter.ValueToString(double, string)"/>
        /// </summary>
        /// <param name="format">A numeric format string such as "F4"</param>
        public static string ValueToString(this double value, string format)
        {
            return Parameter.ValueToString(value, format);
        }
    }
}
