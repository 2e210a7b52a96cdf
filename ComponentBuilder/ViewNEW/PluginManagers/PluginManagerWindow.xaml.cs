using SIMULTAN.UI.Controls.Windows;
using System.Windows;

namespace ComponentBuilder.ViewNEW.PluginManagers
{
    /// <summary>
    /// WPF Window for Plugin Management
    /// </summary>
    public partial class PluginManagerWindow : DTBaseDialog
    {
        /// <summary>
        /// Creates a new <see cref="PluginManagerWindow"/>
        /// </summary>
        /// <param name="vm">The VM used for the window. This constructor also sets the Owner for the VM</param>
        public PluginManagerWindow(PluginManagerVM vm)
        {
            this.InitializeComponent();
            this.DataContext = vm;
            // The window is handed to the VM so its message boxes and child dialogs get an owner.
            vm.Window = this;
        }
    }
}
