/*
 * Code-behind of a user control whose constructor only loads its markup-defined content through
 * InitializeComponent and adds no logic.
 */
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.MainWindowContent
{
    /// <summary>
    /// Interaction logic for OpenProjectBackstagePage.xaml
    /// </summary>
    public partial class OpenProjectBackstagePage : UserControl
    {
        public OpenProjectBackstagePage()
        {
            this.InitializeComponent();
        }
    }
}
