using System;

namespace ParameterStructure.Parameter
{
    /// <summary>
    /// The operations a user may perform on a parameter
    /// </summary>
    [Flags]
    public enum ParameterOperations
    {
        /// <summary>
        /// Nothing may be changed
        /// </summary>
        None = 0,
        /// <summary>
        /// The name (and the category) may be changed
        /// </summary>
        EditName = 1,
        /// <summary>
        /// Same as <see cref="EditName"/>: assigning name and category
        /// </summary>
        Assign = EditName,
        /// <summary>
        /// The value, the limits, the unit and the text value may be changed
        /// </summary>
        EditValue = 2,
        /// <summary>
        /// Same as <see cref="EditValue"/>
        /// </summary>
        Value = EditValue,
        /// <summary>
        /// Same as <see cref="EditValue"/>
        /// </summary>
        Modify = EditValue,
        /// <summary>
        /// Same as <see cref="EditValue"/>
        /// </summary>
        WRITE = EditValue,
        /// <summary>
        /// Name and value may be changed
        /// </summary>
        Edit = EditName | EditValue,
        /// <summary>
        /// The parameter may be moved to another component
        /// </summary>
        Move = 4,
        /// <summary>
        /// The parameter may be deleted
        /// </summary>
        Delete = 8,
        /// <summary>
        /// Everything is allowed
        /// </summary>
        All = Edit | Move | Delete,
    }

    /// <summary>
    /// Problems of a parameter, see <see cref="Parameter.State"/>
    /// </summary>
    [Flags]
    public enum ParameterValidity
    {
        /// <summary>
        /// No problem
        /// </summary>
        Valid = 0,
        /// <summary>
        /// The value is NaN
        /// </summary>
        VALUE_NAN = 1,
        /// <summary>
        /// Same as <see cref="VALUE_NAN"/>
        /// </summary>
        NaN = VALUE_NAN,
        /// <summary>
        /// The value lies outside of the limits
        /// </summary>
        VALUE_OUTOFRANGE = 2,
        /// <summary>
        /// Same as <see cref="VALUE_OUTOFRANGE"/>
        /// </summary>
        Range = VALUE_OUTOFRANGE,
        /// <summary>
        /// The name is used by another parameter of the component, or the parameter hides a parameter of the same name
        /// in a referenced component without taking its value from there
        /// </summary>
        NAME_DUPLICATE = 4,
        /// <summary>
        /// Same as <see cref="NAME_DUPLICATE"/>
        /// </summary>
        Reference = NAME_DUPLICATE,
        /// <summary>
        /// The parameter takes its value from a referenced component (<see cref="ParameterStructure.Component.InfoFlow.REF_IN"/>),
        /// but no referenced component contains a parameter of that name
        /// </summary>
        REF_NOT_FOUND = 8,
        /// <summary>
        /// Same as <see cref="REF_NOT_FOUND"/>
        /// </summary>
        Error = REF_NOT_FOUND,
        /// <summary>
        /// The parameter has no name
        /// </summary>
        PARAM_STRUCT_EMPTY = 16,
    }

    /// <summary>
    /// Problems of a calculation, see <see cref="Calculation.State"/>
    /// </summary>
    [Flags]
    public enum CalculationValidity
    {
        /// <summary>
        /// The calculation can be evaluated
        /// </summary>
        Valid = 0,
        /// <summary>
        /// The expression cannot be parsed
        /// </summary>
        InvalidExpression = 1,
        /// <summary>
        /// Same as <see cref="InvalidExpression"/>
        /// </summary>
        ExpressionInvalid = InvalidExpression,
        /// <summary>
        /// A variable of the expression is not bound to a parameter
        /// </summary>
        UnboundParameterError = 2,
        /// <summary>
        /// No return parameter is bound
        /// </summary>
        NoReturnParameter = 4,
    }

    /// <summary>
    /// Result of <see cref="ParameterStructure.Algorithms.Component.ComponentCalculations.ValidateCalculationParameters"/>
    /// </summary>
    public enum CalculationValidationState
    {
        /// <summary>
        /// The parameters may be used
        /// </summary>
        Valid = 0,
        /// <summary>
        /// A parameter does not belong to the component of the calculation or to one of its sub-components
        /// </summary>
        NotInSubtree,
        /// <summary>
        /// A parameter has a propagation that does not allow this use (an output used as input or the other way round)
        /// </summary>
        WrongDirection,
        /// <summary>
        /// A parameter is used as input and as output
        /// </summary>
        InputSameAsOutput,
        /// <summary>
        /// The calculation would (indirectly) write one of its own inputs
        /// </summary>
        CausesLoop,
        /// <summary>
        /// A return parameter takes its value from a value field
        /// </summary>
        ValueFieldAsOutput,
        /// <summary>
        /// A parameter is used by more than one return value
        /// </summary>
        DublicateReturnParam,
    }
}
