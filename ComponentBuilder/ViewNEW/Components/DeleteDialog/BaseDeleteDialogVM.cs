/*
 * Base view model for a delete dialog: it holds the list of problems that subclasses fill, and a
 * header and title that notify bindings when set. The static FlattenTree expands a selection of
 * component list entries into that selection plus every descendant, each entry once.
 */
using ComponentBuilder.ViewNEW.Components.Components;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Components.DeleteDialog
{
    public abstract class BaseDeleteDialogVM : ServiceProviderVM
    {
        /// <summary>
        /// Holds BaseProblemVM entries, created empty in the constructor; the private setter means
        /// bindings only ever see this one instance, and subclasses add or remove items.
        /// </summary>
        public ObservableCollection<BaseProblemVM> Problems { get; private set; }

        private string headerText;
        public string HeaderText { get => this.headerText; protected set { this.headerText = value; NotifyPropertyChanged(nameof(HeaderText)); } }

        private string title;
        public string Title { get => title; protected set { this.title = value; this.NotifyPropertyChanged(nameof(Title)); } }


        public BaseDeleteDialogVM(IServicesProvider servicesProvider) : base(servicesProvider)
        {
            this.Problems = new ObservableCollection<BaseProblemVM>();
        }

        /// <summary>
        /// Walks the tree depth-first with an explicit stack instead of recursion. Entries that are
        /// not ComponentListComponentVM are kept but never expanded. Example: top level [A, B]
        /// where A has children B and C gives {A, B, C}, and B appears once. The result follows the
        /// HashSet's enumeration order, not tree order.
        /// </summary>
        public static List<BaseComponentListVM> FlattenTree(IEnumerable<BaseComponentListVM> topLevelElements)
        {
            var remainingComponentVms = new Stack<ComponentListComponentVM>(topLevelElements.Where(x => x is ComponentListComponentVM).Select(x => (ComponentListComponentVM)x));
            // Seeding the set with the top-level entries keeps a selected child from being added
            // or expanded again when its parent is expanded.
            var deleteList = new HashSet<BaseComponentListVM>(topLevelElements);

            while (remainingComponentVms.Count > 0)
            {
                var currentVm = remainingComponentVms.Pop();
                foreach (var item in currentVm.ChildrenCollection)
                {
                    // This check stops an entry reached through two paths from being pushed twice.
                    if (!deleteList.Contains(item))
                    {
                        deleteList.Add(item);
                        if (item is ComponentListComponentVM)
                            remainingComponentVms.Push((ComponentListComponentVM)item);
                    }
                }
            }

            return deleteList.ToList();
        }
    }
}
