using ParameterStructure.Mapping;
using System.Collections.Generic;
using System.Windows;

namespace ComponentBuilder.ViewNEW.ExcelTools
{
    /// <summary>
    /// Shows trees of <see cref="StructureNode"/>s
    /// </summary>
    public partial class GenericTreeVisWindow : Window
    {
        /// <summary>
        /// The roots of the trees to show
        /// </summary>
        public List<StructureNode> InputStructure
        {
            get { return this.inputStructure; }
            set
            {
                this.inputStructure = value;
                this.PART_Tree.ItemsSource = value;
            }
        }
        private List<StructureNode> inputStructure;

        public GenericTreeVisWindow()
        {
            InitializeComponent();
        }
    }
}
