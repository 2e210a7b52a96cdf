using SIMULTAN.UI.Controls.FastTreeView;

namespace ComponentBuilder.ViewNEW.Components
{
    /// <summary>
    /// The tree of a <see cref="ComponentListVM"/> (its data context): the slots with their components, and below each
    /// component its sub-components, references, parameters, calculations and assets
    /// </summary>
    public partial class ComponentListTreeWidget : FastTreeView
    {
        /// <summary>
        /// Creates a new tree
        /// </summary>
        public ComponentListTreeWidget()
        {
            InitializeComponent();
        }
    }
}
