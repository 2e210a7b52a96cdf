/*
 * Tree view of value fields bound to a ValueFieldListVM. Selection changes and search-box input
 * are passed on to the VM, and an empty search clears the filter. The widget also serves as a drag
 * source: its command collects the selected value fields from every group and starts a local drag
 * carrying them as a List<MultiValue>.
 */
using ParameterStructure.Values;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.Behaviours;
using SIMULTAN.UI.Filters;
using SIMULTAN.Util;

namespace ComponentBuilder.ViewNEW.ValueFields
{
  /// <summary>
  /// Interaction logic for ValueFieldListWidget.xaml
  /// </summary>
  public partial class ValueFieldListWidget : UserControl, IDragCommandSource
  {
    /// <summary>
    /// Null when DataContext is not a ValueFieldListVM, which is why the search handler uses
    /// null-conditional calls.
    /// </summary>
    private ValueFieldListVM VM => DataContext as ValueFieldListVM;

    public System.Windows.Input.ICommand StartDragCommand
    {
      get;
      private set;
    }

    public ValueFieldListWidget()
    {
      StartDragCommand = new LCommand((x) => this.OnDragStartCommand(x));

      InitializeComponent();
    }

    private void TreeView_MultiSelectionChanged(object sender, EventArgs e)
    {
      if (this.DataContext is ValueFieldListVM vm)
      {
        vm.OnSelectionChanged();
      }
    }

    private void PART_FilterBox_Search(object sender, SIMULTAN.UI.Controls.SearchEventArgs e)
    {
      if (string.IsNullOrEmpty(e.SearchString))
        VM?.Filter(null, null);
      else
        VM?.Filter(e.MatchRegex, e.HighlightRegex);
    }

    private void OnDragStartCommand(object sender)
    {
      if (this.DataContext is ValueFieldListVM vm)
      {
        List<BaseValueFieldListVM> selection = new List<BaseValueFieldListVM>();
        // Every group is handed the same list, so selections from all groups end up together.
        vm.Groups.ForEach((x) => x.GetSelectedItems(selection));

        // Groups and any other non-field items are dropped; selecting one group and two fields,
        // for example, yields two MultiValues.
        List<MultiValue> data = selection.Where(x => x is ValueFieldListValueFieldVM).Select(x => ((ValueFieldListValueFieldVM)x).Field).ToList();

        // No drag starts when no value field is selected.
        if (data.Count > 0)
        {
          var dataObject = new DataObject(typeof(List<MultiValue>), data);

          DragDropUtils.DoDragDropLocal(this.PART_TreeView_ValueList, dataObject, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
        }
      }
    }
  }
}
