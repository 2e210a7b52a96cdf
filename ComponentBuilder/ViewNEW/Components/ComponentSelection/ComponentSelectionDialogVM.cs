namespace ComponentBuilder.ViewNEW.Components.ComponentSelection {
    using Filter;
    using MainWindowContent;
    using ParameterStructure.Component;
    using ParameterStructure.Parameter;
    using SIMULTAN.Project;
    using SIMULTAN.UI;
    using SIMULTAN.UI.Controls;
    using SIMULTAN.UI.Controls.Behaviours;
    using SIMULTAN.UI.Controls.FastTreeView;
    using SIMULTAN.UI.Controls.Windows;
    using SIMULTAN.UI.Filters;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Threading;
    using static SIMULTAN.Project.Project;

    /// <summary>
    /// ViewModel of the component selection dialog
    /// </summary>
    public class ComponentSelectionDialogVM : ViewModelBase {

        private MainWindowVM mainWindowVM;

        /// <summary>
        /// The filter used to filter the displayed components
        /// </summary>
        private IFilter currentFilter;

        /// <summary>
        /// The regex used to highlight matching components
        /// </summary>
        private Regex currentHighlightRegex;

        /// <summary>
        /// Setting a non-null list also records it as the list of the last selected project, so
        /// returning to that project reuses it.
        /// </summary>
        private ReadOnlyComponentListVM _ComponentListVM;
        /// <summary>
        /// The ViewModel for the currently displayed ComponentList
        /// </summary>
        public ReadOnlyComponentListVM ComponentListVM {
            get => _ComponentListVM;
            private set {
                if (_ComponentListVM != value) {
                    _ComponentListVM = value;
                    if (value != null)
                        this.lastSelectedProjectComponentList = value;
                    NotifyPropertyChanged(nameof(ComponentListVM));
                }
            }
        }

        /// <summary>
        /// A list of all root projects
        /// </summary>
        public List<ProjectVM> Projects { get; }

        /// <summary>
        /// The last selected project and its list are never reset to null, so switching away and
        /// back restores the earlier list without rebuilding it.
        /// </summary>
        private ProjectVM _SelectedProject;
        private ProjectVM lastSelectedProject;
        private ReadOnlyComponentListVM lastSelectedProjectComponentList;
        /// <summary>
        /// The selected project
        /// </summary>
        public ProjectVM SelectedProject {
            get => _SelectedProject;
            set {
                if (_SelectedProject != value) {
                    _SelectedProject = value;
                    NotifyPropertyChanged(nameof(SelectedProject));

                    // Going back to the last selected project reuses its cached list, which keeps
                    // its filter, expansion and selection state.
                    if (this.lastSelectedProject == value) {
                        this.ComponentListVM = this.lastSelectedProjectComponentList;
                    } else if (value != null) {
                        if (value != null) {
                            value.IsExpanded = true;

                            // A new list is built for every other project and gets the current
                            // selection filter and search filter before it is shown, so it matches
                            // what was displayed before.
                            ReadOnlyComponentListVM ComponentList = new ReadOnlyComponentListVM(value.Project, value.Project.AllProjectDataManagers.UsersManager, mainWindowVM, mainWindowVM.ServiceProvider, null, false, this.GenerationFilter);
                            ComponentList.SelectionFilter = SelectionFilter;
                            ComponentList.Filter(currentFilter, currentHighlightRegex);
                            this.ComponentListVM = ComponentList;

                            UpdateCurrentSelection();
                        }
                    } else {
                        // Clearing the selected project clears the displayed list, but the cached
                        // list of the last project is kept.
                        this.ComponentListVM = null;
                    }

                    if (value != null)
                        this.lastSelectedProject = value;
                }
            }
        }


        /// <summary>
        /// The additional filter becomes the current filter only while no search filter is set;
        /// once a search runs, the search filter wraps it instead.
        /// </summary>
        private IFilter<BaseComponentListVM> additionalFilter;
        /// <summary>
        /// An additional filter applied to all components
        /// </summary>
        public IFilter<BaseComponentListVM> AdditionalFilter {
            get => additionalFilter;
            set {
                additionalFilter = value;

                // When a search filter is active the new value is only stored here; it takes
                // effect with the next search.
                if (currentFilter == null) {
                    currentFilter = value;
                    if (this.ComponentListVM != null)
                        this.ComponentListVM.Filter(currentFilter, currentHighlightRegex);
                }
            }
        }

        /// <summary>
        /// Filter for the generation.
        /// In the dialog the generation can only be toggled, not filtered.
        /// So it can only be used to remove higher levels.
        /// </summary>
        public IFilter<Type> GenerationFilter { get; set; }

        /// <summary>
        /// Changing this filter is passed on right away to the displayed list; a list created later
        /// takes it over in SelectedProject.
        /// </summary>
        private IFilter<BaseComponentListVM> selectionFilter;
        /// <summary>
        /// The filter for selectable items
        /// </summary>
        public IFilter<BaseComponentListVM> SelectionFilter {
            get => this.selectionFilter;
            set {
                this.selectionFilter = value;
                if (this.ComponentListVM != null)
                    this.ComponentListVM.SelectionFilter = this.SelectionFilter;
            }
        }


        private Component currentComponent;
        /// <summary>
        /// The currently selected component
        /// </summary>
        public Component CurrentComponent {
            get => currentComponent;
            set {
                if (currentComponent != value) {
                    currentComponent = value;
                    NotifyPropertyChanged(nameof(CurrentComponent));
                }
            }
        }


        private Parameter currentParameter;
        /// <summary>
        /// The currently selected parameter
        /// </summary>
        public Parameter CurrentParameter {
            get => currentParameter;
            set {
                if (currentParameter != value) {
                    currentParameter = value;
                    NotifyPropertyChanged(nameof(CurrentParameter));
                }
            }
        }


        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="rootProject">The root project whose hierarchy is displayed in the dialog</param>
        /// <param name="mainVM">The main window view model</param>
        public ComponentSelectionDialogVM(HierarchicalProject rootProject, MainWindowVM mainVM) {
            // Both arguments are required; the dialog cannot build any component list without the
            // main window view model and its service provider.
            if (rootProject == null)
                throw new ArgumentNullException(nameof(rootProject));
            if (mainVM == null)
                throw new ArgumentNullException(nameof(mainVM));

            this.mainWindowVM = mainVM;

            // Only the root project is listed here; ProjectVM builds the child projects below it
            // recursively.
            Projects = new List<ProjectVM>() { new ProjectVM(rootProject) };
        }

        /// <summary>
        /// Displays all components in the chosen project which fit the filter
        /// </summary>
        /// <param name="filter">The filter</param>
        /// <param name="highlightRegex">The regex used to highlight matching components</param>
        public void Filter(IFilter filter, Regex highlightRegex) {
            // The filter and regex are stored so that lists created later for other projects start
            // with the same search.
            this.currentFilter = filter;
            this.currentHighlightRegex = highlightRegex;
            this.ComponentListVM?.Filter(currentFilter, currentHighlightRegex);
        }

        /// <summary>
        /// Updates the displayed ComponentList to the current project and expands to the current selection
        /// </summary>
        private void UpdateCurrentSelection() {
            //Expand the component and parameter VM
            if (this.ComponentListVM != null) {
                try {
                    List<BaseComponentListVM> vmHierarchy = null;

                    // A parameter takes precedence over a component, and each is used only if it
                    // belongs to the selected project; otherwise nothing is expanded.
                    if (currentParameter != null && this.SelectedProject.Project.IsInProject(currentParameter))
                        vmHierarchy = this.ComponentListVM.GetVMHierarchy(currentParameter);
                    else if (currentComponent != null && this.SelectedProject.Project.IsInProject(currentComponent))
                        vmHierarchy = this.ComponentListVM.GetVMHierarchy(currentComponent);

                    if (vmHierarchy != null) {
                        // All items of the hierarchy except the last are expanded; the last one is
                        // the target item and gets selected.
                        for (int i = 0; i < vmHierarchy.Count - 1; i++)
                            vmHierarchy[i].IsExpanded = true;

                        var currentVM = vmHierarchy[vmHierarchy.Count - 1];
                        currentVM.IsSelected = true;
                        // Scrolling is queued on the dispatcher so that it runs after the expanded
                        // tree items have been created.
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => { currentVM.BringIntoView(); }));
                    }
                }
                catch (Exception) {
                    // Any failure while resolving the hierarchy leaves no selection instead of a
                    // partial one.
                    this.ComponentListVM.DeselectAll();
                }
            }
        }



        /// <summary>
        /// Depth-first search of the project tree; returns the first project that contains the
        /// component, or null if none does.
        /// </summary>
        private ProjectVM ProjectFromComponent(ProjectVM project, Component component) {
            if (project.Project.IsInProject(component))
                return project;

            foreach (var p in project.ChildProjects) {
                ProjectVM result = ProjectFromComponent(p, component);
                if (result != null)
                    return result;
            }

            return null;
        }

        private ProjectVM ProjectFromParameter(ProjectVM project, Parameter parameter) {
            // A parameter not attached to a component cannot be placed in any project, so null is
            // returned.
            if (parameter.Component == null) return null;
            return ProjectFromComponent(project, parameter.Component);
        }


        /// <summary>
        /// Initializes the view.
        /// Selects and expands everything to show the the currently selected component/parameter
        /// </summary>
        public void InitView() {
            // If the component or parameter is not found in any project, SelectedProject becomes
            // null and no list is shown.
            if (currentParameter != null)
                SelectedProject = ProjectFromParameter(Projects[0], currentParameter);
            else if (currentComponent != null)
                SelectedProject = ProjectFromComponent(Projects[0], currentComponent);
            else
                SelectedProject = Projects.First();

            if (SelectedProject != null) {
                SelectedProject.IsSelected = true;
                SelectedProject.IsExpanded = true;
            }

            UpdateCurrentSelection();
        }


        /// <summary>
        /// Called when the selection changes
        /// </summary>
        /// <param name="reason">The reason the selection changed</param>
        public void OnSelectionChanged(MultiSelectionChangedReason reason) {
            // The backing fields are cleared directly, so no change notification is raised for
            // CurrentComponent or CurrentParameter.
            currentComponent = null;
            currentParameter = null;

            this.ComponentListVM?.OnSelectionChanged(reason);
        }


    }

}
