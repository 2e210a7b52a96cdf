using ParameterStructure.Values;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    /// <summary>
    /// Shows a function value field and its graphs (data context: <see cref="EditMultiValueFunctionWidgetVM"/>)
    /// </summary>
    public partial class EditMultiValueFunctionWidget : UserControl
    {
        public EditMultiValueFunctionWidget()
        {
            InitializeComponent();
        }

        private void AddGraph_Click(object sender, RoutedEventArgs e)
        {
            // The new graph has no points yet, lies on the shown Z layer and gets the first free name
            if (this.DataContext is EditMultiValueFunctionWidgetVM vm)
            {
                int counter = 0;
                while (vm.Function.GetGraph(string.Format("Graph {0}", counter)) != null)
                    counter++;

                var graph = new MultiValueFunctionGraph(string.Format("Graph {0}", counter), vm.SelectedZIndex, new MultiValueFunctionPoint[0]);
                vm.Function.Graphs.Add(graph);
                this.PART_Graph.SelectedItem = graph;
            }
        }

        private void AddPoint_Click(object sender, RoutedEventArgs e)
        {
            // The point goes behind the points with a smaller or equal X, so the graph stays ordered along X
            if (this.PART_Graph.SelectedItem is MultiValueFunctionGraph graph)
            {
                var point = new MultiValueFunctionPoint(this.PART_PointX.Value, this.PART_PointY.Value);
                graph.Points.Insert(graph.Points.Count(x => x.X <= point.X), point);
            }
        }
    }
}
