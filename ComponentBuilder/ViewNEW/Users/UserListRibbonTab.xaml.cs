/*
 * Ribbon tab for the user list; its code-behind does nothing but load the XAML markup.
 */
using Fluent;
using ParameterStructure.Users;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Users
{
  /// <summary>
  /// Interaction logic for UserListRibbonTab.xaml
  /// </summary>
  public partial class UserListRibbonTab : RibbonTabItem
  {
    public UserListRibbonTab()
    {
      this.InitializeComponent();
    }
  }
}
