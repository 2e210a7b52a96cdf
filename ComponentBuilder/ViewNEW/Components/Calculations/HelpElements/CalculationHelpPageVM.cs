/*
 * Page view models for the calculation help window. Each page carries a display name, and the
 * operation page also carries the list of operation entries to show.
 */
using ParameterStructure.Calculations;
using System.Collections.Generic;
using System.Windows;

namespace ComponentBuilder.ViewNEW.Components.Calculations.HelpElements
{
    public abstract class CalculationHelpPageBaseVM
    {
        public string Name { get; }

        public CalculationHelpPageBaseVM(string name)
        { this.Name = name; }

    }

    public class MultiValueCalculationHelpWindowGeneral : CalculationHelpPageBaseVM
    {
        /// <summary>
        /// The name is the localized general-help string from the resource table.
        /// </summary>
        public MultiValueCalculationHelpWindowGeneral() : base(SIMULTAN.Lang.CM_MVCALCHELP_GENERAL)
        {
        }
    }

    public class MultiValueCalculationOperationHelpPageVM : CalculationHelpPageBaseVM
    {
        public List<object> Operations { get; }

        public MultiValueCalculationOperationHelpPageVM(string name, List<object> operations)
            : base(name)
        {
            this.Operations = operations;
        }
    }
}
