using ComponentBuilder.ViewNEW.Components;
using ComponentBuilder.ViewNEW.Components.Errors;
using SIMULTAN.UI;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Parameters
{
    /// <summary>
    /// An error or warning entry of an item in the parameter list
    /// </summary>
    public class ParameterListErrorVM : BaseListItemErrorVM
    {
        private ParameterListVM parameterList;

        /// <summary>
        /// Gets a command to navigate to the source of the error
        /// </summary>
        public ICommand GoToCommand { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="state">The severity of the entry</param>
        /// <param name="message">The message to display</param>
        /// <param name="parameterList">The parameter list the entry belongs to</param>
        public ParameterListErrorVM(ComponentListItemState state, string message, ParameterListVM parameterList)
        {
            // The parameter list is stored here but is not otherwise used in the code shown.
            this.Message = message;
            this.State = state;

            this.parameterList = parameterList;
        }
    }
}
