/*
 * Builds the problem list shown before components are moved under a target component. It flattens
 * the view models of the moved components, then, for each parameter among them, collects
 * referencing calculations that would no longer be valid after the move and are not moved
 * themselves. These are grouped into one ParameterInCalculationProblemVM per parameter. The header
 * counts only the top-level moved items, not the flattened ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ComponentBuilder.ViewNEW.Components.Calculations;
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.Parameters;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.UI.Services;

namespace ComponentBuilder.ViewNEW.Components.DeleteDialog
{
    /// <summary>
    /// A dialog that is shown, whenever the user wants to move a component
    /// </summary>
    public class MoveComponentDeleteDialogVM : BaseDeleteDialogVM
    {
        public MoveComponentDeleteDialogVM(IEnumerable<Component> movingObjects, Component target, IServicesProvider servicesProvider, UsersManager usersManager,
            ComponentListVM componentList) : base(servicesProvider)
        {
            Title = Lang.CM_MOVEDIALOG_TITLE;
            HeaderText = string.Format(Lang.CM_MOVEDIALOG_HEADER, movingObjects.Count());

            List<BaseComponentListVM> allMovingObjects = FlattenTree(movingObjects.Select(x => componentList.GetVM(x)));
            foreach (var obj in allMovingObjects)
            {
                if (obj is ComponentListParameterVM paramvm)
                {
                    // A calculation is kept only if the target is neither its owning component nor
                    // a descendant of it, and no calculation view model in the flattened move set
                    // wraps it. For example, a move into a child of the calculation's component
                    // yields no problem.
                    var calcs = paramvm.Parameter.GetReferencingCalculations().Where(x => !IsValidTarget(x, target) && !allMovingObjects.Any(dc => dc is ComponentListCalculationVM && ((ComponentListCalculationVM)dc).Calculation == x)).ToList();
                    if (calcs.Count > 0)
                    {
                        ParameterInCalculationProblemVM problem = new ParameterInCalculationProblemVM(paramvm.Parameter, calcs, usersManager);
                        Problems.Add(problem);
                    }
                }
            }
        }

        private bool IsValidTarget(Calculation calculation, Component component)
        {
            // A null target counts as invalid, so every referencing calculation that is not itself
            // moved becomes a problem.
            if (component == null) return false;
            return component == calculation.Component || ComponentStructure.IsDirectOrIndirectChildOf(component, calculation.Component);
        }
    }
}
