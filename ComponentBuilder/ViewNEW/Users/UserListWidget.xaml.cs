using SIMULTAN.UI.Controls;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Users
{
    /// <summary>
    /// The widget of the <see cref="UserListVM"/> widget.
    /// </summary>
    public partial class UserListWidget : UserControl
    {
        /// <summary>
        /// Creates a new instance of <see cref="UserListWidget"/>
        /// </summary>
        public UserListWidget()
        {
            InitializeComponent();
        }

        private void PART_FilterBox_Search(object sender, SearchEventArgs e)
        {
            // The search is ignored unless the widget is bound to a UserListVM.
            if (this.DataContext is UserListVM uv_vm)
                uv_vm.Filter(e.SearchString, e.HighlightRegex);
        }
    }
}
