/*
 * Code-behind that copies the list view's selection into the view model and opens the edit dialog
 * when an item is double-clicked.
 */
using SIMULTAN.Util;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GeometryViewer.View.GeoReferences
{
    /// <summary>
    /// Interaction logic for GeoReferenceManagerWidget.xaml
    /// </summary>
    public partial class GeoReferenceManagerWidget : UserControl
    {
        private GeoReferenceManagerVM VM => (GeoReferenceManagerVM)this.DataContext;

        public GeoReferenceManagerWidget()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds SelectedObjects from scratch on every selection change, keeping only items that
        /// are GeoReferenceVM.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.VM.SelectedObjects.Clear();
            foreach (var item in this.PART_ListView_Reference.SelectedItems)
            {
                if (item is GeoReferenceVM geoRef)
                    this.VM.SelectedObjects.Add(geoRef);
            }
        }

        private void PART_ListView_Reference_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is cast with as, so a non-reference context
            // reaches StartEdit as null, which StartEdit ignores.
            if (e.OriginalSource is FrameworkElement frmwrkElement && frmwrkElement.DataContext != null)
            {
                this.VM.StartEdit(frmwrkElement.DataContext as GeoReferenceVM);
            }
        }
    }
}
