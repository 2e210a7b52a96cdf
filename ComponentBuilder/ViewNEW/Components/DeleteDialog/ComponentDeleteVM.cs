namespace ComponentBuilder.ViewNEW.Components.DeleteDialog
{
    /// <summary>
    /// Defines which action to perform for a reference in another component
    /// </summary>
    public enum ComponentReferencedAction
    {
        /// <summary>
        /// Remove deletes the reference from the other component; Keep leaves it.
        /// </summary>
        Remove,
        Keep,
    }

    /// <summary>
    /// Defines which action to perform for a a componentParameter used in calculation
    /// </summary>
    public enum ParameterInCalculationDeleteAction
    {
        /// <summary>
        /// Replace keeps the current value, Remove drops the parameter, Unbind breaks the binding.
        /// </summary>
        ReplaceWithValue,
        Remove,
        Unbind
    }
}
