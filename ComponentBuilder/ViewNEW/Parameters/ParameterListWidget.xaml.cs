using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Behaviours;
using SIMULTAN.UI.Controls.FastTreeView;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ParameterStructure.Parameter;
using SIMULTAN.Util;
using SIMULTAN.UI.Utils;

namespace ComponentBuilder.ViewNEW.Parameters
{
    /// <summary>
    /// Interaction logic for ParameterListWidget.xaml
    /// </summary>
    public partial class ParameterListWidget : UserControl, IDragCommandSource
    {
        /// <summary>
        /// Command for starting a drag
        /// </summary>
        public ICommand StartDragCommand { get; private set; }

        /// <summary>
        /// Gets the current view model
        /// </summary>
        private ParameterListVM VM
        {
            get
            {
                // Sometimes, the DataContext of child elements changes.
                // For this case, we need to check the DataContext each time the VM value is accessed
                return DataContext as ParameterListVM;
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="ParameterListWidget"/>
        /// </summary>
        public ParameterListWidget()
        {
            this.StartDragCommand = new LCommand(x => this.OnStartDragCommand(), x => true);
            InitializeComponent();
        }

        private void OnStartDragCommand()
        {
            // VM is read from DataContext and is not null-checked here, so a drag with a
            // non-matching DataContext throws.
            if (VM.CanDrag())
            {
                DataObject data = new DataObject();

                // If nothing is selected, an empty data object is still dragged.
                if (VM.SelectedParameters.Count > 0)
                {
                    List<Parameter> parameterList = VM.SelectedParameters.Select(x => x.Parameter).ToList();
                    // Keyed by the list type, so drop targets must ask for typeof(List<Parameter>)
                    // to read it.
                    data.SetData(typeof(List<Parameter>), parameterList);
                }

                DragDropUtils.DoDragDropLocal(this, data, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
            }
        }

        private void PART_TreeView_NetworkList_MultiSelectionChanged(object sender, MultiSelectionChangedEventArgs e)
        {
            ParameterListVM VM = this.DataContext as ParameterListVM;
            if (VM != null)
            {
                // The VM may ask for the selection event to be sent again on mouse up. This is
                // passed back through the event args.
                bool resend = false;
                VM.OnSelectionChanged(e.Reason, ref resend);
                e.ResendOnMouseUp = resend;
            }
        }

        private void PART_FilterBox_Search(object sender, SearchEventArgs e)
        {
            // An empty search removes the filter instead of applying a regex that matches
            // everything.
            if(string.IsNullOrEmpty(e.SearchString))
            {
                VM?.Filter(null, null);
                return;
            }
            VM?.Filter(new ParameterListRegexFilter(e.MatchRegex), e.HighlightRegex);
        }
    }
}
