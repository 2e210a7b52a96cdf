using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.Users;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.Users
{
  /// <summary>
  /// Custom menu button for a <see cref="CurrentUserVM"/>
  /// </summary>
  public partial class CurrentUserWidget : UserControl
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public CurrentUserWidget()
    {
      InitializeComponent();
    }

    /// <summary>
    /// Event callback for button click events inside the user menu
    /// </summary>
    /// <param name="sender">Sender</param>
    /// <param name="e">Event args</param>
    private void PopupButton_Click(object sender, RoutedEventArgs e)
    {
      // Both menu buttons share this handler, so the popup closes after either action.
      this.PART_MenuButton_CurrentUser.IsPopupOpen = false;
    }
  }
}
