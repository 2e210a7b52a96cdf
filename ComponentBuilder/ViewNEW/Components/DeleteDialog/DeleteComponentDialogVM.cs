using ComponentBuilder.ViewNEW.Components.Calculations;
using ComponentBuilder.ViewNEW.Components.Components;
using ComponentBuilder.ViewNEW.Components.Parameters;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Component;
using ParameterStructure.Users;
using SIMULTAN;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.DeleteDialog
{
    /// <summary>
    /// A dialog that is shown, whenever the user wants to delete a component
    /// </summary>
    public class DeleteComponentDialogVM : BaseDeleteDialogVM
    {
        /// <summary>
        /// The number of components that are about to be deleted
        /// </summary>
        public int ComponentCount { get; private set; }
        /// <summary>
        /// The number of parameters that are about to be deleted
        /// </summary>
        public int ParameterCount { get; private set; }

        private UsersManager usersManager;

        public DeleteComponentDialogVM(IEnumerable<BaseComponentListVM> deletingObjects, IServicesProvider servicesProvider, UsersManager usersManager) : base(servicesProvider)
        {
            Title = Lang.CM_DELETEDIALOG_TITLE;
            this.usersManager = usersManager;

            // Flattened once so the problem search and both counts see the full set, including
            // nested children of the selected objects.
            List<BaseComponentListVM> allDeletingObjects = FlattenTree(deletingObjects);

            //Look for problems
            Problems.AddRange(allDeletingObjects.SelectMany(x => x.GetDeleteProblems(allDeletingObjects)));

            // Only component and parameter entries are counted; other entry types in the list are
            // ignored by the header. Example: 2 components holding 5 parameters give "2" and "5".
            ComponentCount = allDeletingObjects.Count(x => x is ComponentListComponentVM);
            ParameterCount = allDeletingObjects.Count(x => x is ComponentListParameterVM);
            HeaderText = string.Format(Lang.CM_DELETEDIALOG_HEADER, ComponentCount, ParameterCount);
        }

        /// <summary>
        /// Solves the problems (calls the Solve method in the corresponding <see cref="BaseProblemVM"/>
        /// </summary>
        public void SolveProblems()
        {
            // Problems are solved in the order they were added; each decides its own action per
            // calculation.
            foreach (var problem in Problems)
                problem.Solve();
        }
    }
}
