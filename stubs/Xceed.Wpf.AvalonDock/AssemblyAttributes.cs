// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: the XAML namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Controls")]
[assembly: XmlnsPrefix("http://schemas.xceed.com/wpf/xaml/avalondock", "avalonDock")]
