namespace ComponentBuilder.ViewNEW.Components.Errors
{
    /// <summary>
    /// A error message for a <see cref="BaseComponentListVM"/>
    /// </summary>
    public class BaseListItemErrorVM : SIMULTAN.UI.ViewModelBase
    {
        /// <summary>
        /// Error message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// State indicating how to deal with this error
        /// </summary>
        public ComponentListItemState State { get; set; }
    }
}
