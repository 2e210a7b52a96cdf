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
    using System.Windows.Input;
    using System.Windows.Threading;
    using static SIMULTAN.Project.Project;

    /// <summary>
    /// A dialog for selecting a component
    /// </summary>
    public partial class ComponentSelectionDialog : DTOkCancelDialog, IDragCommandSource {
        /// <summary>
        /// The ViewModel
        /// </summary>
        private ComponentSelectionDialogVM VM => DataContext as ComponentSelectionDialogVM;

        /// <summary>
        /// Gets the command that starts a drag process
        /// </summary>
        public ICommand StartDragCommand => null;

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="vm">The ViewModel</param>
        public ComponentSelectionDialog(ComponentSelectionDialogVM vm) {
            // The DataContext is set before InitView and InitializeComponent so that bindings
            // created while the XAML loads already see the view model with its project and
            // selection in place.
            this.DataContext = vm;
            vm.InitView();
            this.InitializeComponent();
        }

        /// <summary>
        /// Called when a search string is entered in the ui
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchTextBox_Search(object sender, SearchEventArgs e) {
            // An empty search removes only the text part of the filter; the additional filter
            // stays in force.
            if (string.IsNullOrEmpty(e.SearchString)) {
                VM?.Filter(VM.AdditionalFilter, null);
            } else {
                // The regex filter wraps the additional filter so both apply together, and the
                // highlight regex marks the matches in the list.
                VM?.Filter(new ComponentListRegexFilter(e.MatchRegex, VM.AdditionalFilter), e.HighlightRegex);
            }
        }

        /// <summary>
        /// Called when the selected item changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComponentListTreeWidget_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e) {
            // The view model clears its stored component and parameter before passing the reason
            // on to the list.
            VM?.OnSelectionChanged(e.Reason);
        }
    }
}
