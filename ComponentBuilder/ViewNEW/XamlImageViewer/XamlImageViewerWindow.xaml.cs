/*
 * Window for the XAML image viewer; it sets the view model as DataContext before
 * InitializeComponent and has it re-render the bitmap once on load and whenever the image element
 * changes size.
 */
using Fluent;
using System.Windows;
using System.Windows.Controls;

namespace ComponentBuilder.ViewNEW.XamlImageViewer
{
    /// <summary>
    /// Interaction logic for XamlImageViewerWindow.xaml
    /// </summary>
    public partial class XamlImageViewerWindow : RibbonWindow
    {
        public XamlImageViewerWindow(XamlImageViewerVM vm)
        {
            this.DataContext = vm;
            InitializeComponent();
            this.Loaded += XamlImageViewerWindow_Loaded;

        }

        private void XamlImageViewerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            (this.DataContext as XamlImageViewerVM).Resized();
        }


        private void Image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            (this.DataContext as XamlImageViewerVM).Resized();
        }
    }
}
