using SIMULTAN.UI.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Data;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;

namespace SIMULTAN.UI
{
    /// <summary>
    /// Fills a docking manager with the documents and tool widgets (anchorables) of a window and saves and restores
    /// the arrangement of the panes in a layout file
    /// </summary>
    public static class DockLayoutIO
    {
        /// <summary>
        /// Puts the view models into the docking manager (each wrapped in a <see cref="LayoutItemDataContainer"/>) and
        /// restores the saved arrangement. Later changes of the view model collections are followed. The titles of the
        /// panes follow the Title of the view models, the content ids their ContentId, the active pane their IsActive (<see cref="BaseDockWidgetVM"/>).
        /// A tool widget is shown while its view model is not closed; hiding its pane closes the view model.
        /// </summary>
        /// <param name="manager">The docking manager</param>
        /// <param name="layoutFile">The saved layout. Ignored when null, missing or unreadable</param>
        /// <param name="anchorables">The view models of the tool widgets, or null</param>
        /// <param name="documents">The view models of the documents, or null</param>
        public static void Load(DockingManager manager, FileInfo layoutFile, IEnumerable anchorables, IEnumerable documents)
        {
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));
            if (manager.Layout == null)
                manager.Layout = new LayoutRoot();

            var containers = new Dictionary<object, LayoutItemDataContainer>();
            manager.AnchorablesSource = Mirror(manager, anchorables, containers);
            manager.DocumentsSource = Mirror(manager, documents, containers);
            UpdateContents(manager);

            if (layoutFile != null && File.Exists(layoutFile.FullName))
            {
                var serializer = new XmlLayoutSerializer(manager);
                serializer.LayoutSerializationCallback += (s, e) =>
                {
                    var container = containers.Values.FirstOrDefault(x => ContentId(x.Data) == e.Model.ContentId);
                    if (container != null)
                        e.Content = container;
                    else
                        e.Cancel = true;
                };
                try
                {
                    serializer.Deserialize(layoutFile.FullName);
                }
                catch (Exception)
                {
                    // A broken layout file leaves the default arrangement
                }
                UpdateContents(manager);
            }
            // The widget focused before its pane existed becomes the active content
            var focused = containers.Values.FirstOrDefault(x => x.Data is BaseDockWidgetVM widget && widget.IsFocused);
            if (focused != null)
                manager.ActiveContent = focused;
        }

        /// <summary>
        /// Saves the arrangement of the panes
        /// </summary>
        /// <param name="manager">The docking manager</param>
        public static void Save(DockingManager manager, FileInfo layoutFile)
        {
            if (manager == null || layoutFile == null)
                return;
            if (!layoutFile.Directory.Exists)
                layoutFile.Directory.Create();
            new XmlLayoutSerializer(manager).Serialize(layoutFile.FullName);
        }

        /// <summary>
        /// Deletes a saved layout, so the next start uses the default arrangement
        /// </summary>
        public static void Delete(FileInfo layoutFile)
        {
            if (layoutFile != null && File.Exists(layoutFile.FullName))
                File.Delete(layoutFile.FullName);
        }

        /// <summary>
        /// Returns the content id of a view model: the ContentId of a <see cref="BaseDockWidgetVM"/>, the type name otherwise
        /// </summary>
        /// <returns>The content id</returns>
        public static string ContentId(object viewModel)
        {
            return (viewModel as BaseDockWidgetVM)?.ContentId ?? viewModel?.GetType().FullName;
        }

        private static ObservableCollection<LayoutItemDataContainer> Mirror(DockingManager manager, IEnumerable source,
            Dictionary<object, LayoutItemDataContainer> containers)
        {
            var result = new ObservableCollection<LayoutItemDataContainer>();
            if (source == null)
                return result;

            Action sync = () =>
            {
                var models = source.Cast<object>().ToList();
                foreach (var removed in result.Where(x => !models.Contains(x.Data)).ToList())
                    result.Remove(removed);
                foreach (var model in models)
                {
                    if (!containers.TryGetValue(model, out var container))
                    {
                        container = new LayoutItemDataContainer(model);
                        containers.Add(model, container);
                    }
                    if (!result.Contains(container))
                        result.Add(container);
                }
                UpdateContents(manager);
            };
            sync();

            if (source is INotifyCollectionChanged ncc)
                ncc.CollectionChanged += (s, e) => sync();
            return result;
        }

        private static void UpdateContents(DockingManager manager)
        {
            if (manager.Layout == null)
                return;
            foreach (var content in manager.Layout.Descendents().OfType<LayoutContent>())
            {
                if (content.Content is LayoutItemDataContainer container)
                {
                    content.ContentId = ContentId(container.Data);
                    if (container.Data is BaseDockWidgetVM && BindingOperations.GetBinding(content, LayoutContent.TitleProperty) == null)
                        BindingOperations.SetBinding(content, LayoutContent.TitleProperty, new Binding(nameof(BaseDockWidgetVM.Title)) { Source = container.Data });
                    if (container.Data is BaseDockWidgetVM && BindingOperations.GetBinding(content, LayoutContent.IsActiveProperty) == null)
                        BindingOperations.SetBinding(content, LayoutContent.IsActiveProperty, new Binding(nameof(BaseDockWidgetVM.IsActive))
                        {
                            Source = container.Data,
                            Mode = BindingMode.TwoWay,
                        });
                    if (content is LayoutAnchorable anchorable && container.Data is BaseDockWidgetVM widget && BindingOperations.GetBinding(content, LayoutAnchorable.IsVisibleProperty) == null)
                    {
                        // A pane hidden in the loaded layout stays closed
                        if (!anchorable.IsVisible)
                            widget.IsClosed = true;
                        BindingOperations.SetBinding(content, LayoutAnchorable.IsVisibleProperty, new Binding(nameof(BaseDockWidgetVM.IsClosed))
                        {
                            Source = container.Data,
                            Mode = BindingMode.TwoWay,
                            Converter = new InverseBoolConverter(),
                        });
                    }
                }
            }
        }

        private class InverseBoolConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(bool)value;
        }
    }
}
