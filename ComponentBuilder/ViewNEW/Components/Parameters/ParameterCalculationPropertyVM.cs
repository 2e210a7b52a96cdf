using ParameterStructure.Component;
using ParameterStructure.Parameter;
using SIMULTAN;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.Util;
using System.Collections.Generic;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Parameters
{
    /// <summary>
    /// ViewModel to represent a Calculation referencing a Parameter
    /// </summary>
    public class ParameterCalculationPropertyVM
    {
        /// <summary>
        /// The calculation
        /// </summary>
        private Calculation calculation;
        /// <summary>
        /// Parameter the calculation refers to. This is either an input or return parameter
        /// </summary>
        private Parameter parameter;

        /// <summary>
        /// The componentList used for navigation
        /// </summary>
        private ComponentListVM componentListVM;

        /// <summary>
        /// Command used to navigate to the calculation
        /// </summary>
        public ICommand GoToCommand { get; private set; }

        /// <summary>
        /// The calculation
        /// </summary>
        public Calculation Calculation { get { return calculation; } }

        /// <summary>
        /// The name of the calculation
        /// </summary>
        public string Name { get { return calculation.Name; } }

        /// <summary>
        /// Text that describes the relationship between the calculation and the parameter
        /// </summary>
        public string ParameterText {
            get {
                // Return parameters are checked first, so a parameter that appears both as a
                // return and as an input of the same calculation is labelled as output.
                if (calculation.ReturnParams.TryFirstOrDefault(x => x.Value == parameter,
                    out KeyValuePair<string, Parameter> ret))
                {
                    return string.Format(Lang.CM_PARAM_CALC_FORMAT, ret.Key, Lang.CM_PARAM_CALC_FORMAT_OUTPUT);
                }

                if (calculation.InputParams.TryFirstOrDefault(x => x.Value == parameter,
                    out KeyValuePair<string, Parameter> input))
                {
                    return string.Format(Lang.CM_PARAM_CALC_FORMAT, input.Key, Lang.CM_PARAM_CALC_FORMAT_INPUT);
                }

                // Null when the parameter is neither an input nor a return parameter of this
                // calculation.
                return null;
            }
        }

        /// <summary>
        /// Creates a new ParameterCalculationPropertyVM
        /// </summary>
        /// <param name="parameter">Parameter the calculation refers to</param>
        /// <param name="calculation">The calculation</param>
        public ParameterCalculationPropertyVM(Parameter parameter, Calculation calculation, ComponentListVM componentListVM)
        {
            this.parameter = parameter;
            this.calculation = calculation;

            this.componentListVM = componentListVM;

            this.GoToCommand = new LCommand(x => { this.OnGoToCommand(); });
        }

        /// <summary>
        /// Opens the tree down to the calculation and selects it; nothing happens when the
        /// calculation has no view model path in the component list.
        /// </summary>
        private void OnGoToCommand()
        {
            // Navigate to calculation
            var path = componentListVM.GetVMHierarchy(calculation);
            if (path != null)
            {
                // Existing selections are cleared first so that only the calculation ends up
                // selected.
                componentListVM.DeselectAll();
                // All entries before the calculation are expanded, including its direct parent.
                // With a path of 4 entries, indices 0 to 2 get expanded and index 3 is selected.
                for (int i = 0; i < path.Count - 1; i++)
                    path[i].IsExpanded = true;
                // The last entry of the path is the calculation itself.
                path[path.Count - 1].IsSelected = true;
                path[path.Count - 1].BringIntoView();
            }
        }
    }
}
