// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: saves the layout of a docking manager as XML and loads
// it again.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    /// <summary>
    /// Saves the layout of a <see cref="DockingManager"/> (panels, panes, sizes, and per content its ContentId, Title,
    /// selection and visibility) as XML, and loads such a file into the manager. Models are not saved: when loading,
    /// <see cref="LayoutSerializationCallback"/> gives each content its model.
    /// </summary>
    public class XmlLayoutSerializer
    {
        /// <summary>
        /// Only RootPanel is written; AvalonDock's own serializer also saves the floating windows,
        /// the hidden anchorables and the side anchor groups of LayoutRoot, so a layout saved with
        /// this stub loses them.
        /// </summary>
        private static readonly GridLengthConverter LengthConverter = new GridLengthConverter();
        private readonly DockingManager manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));
            this.manager = manager;
        }

        /// <summary>Raised for every content of a layout being loaded, to give it its model</summary>
        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        #region Saving

        /// <summary>Saves the layout into a file</summary>
        public void Serialize(string filepath)
        {
            XElement root = new XElement(nameof(LayoutRoot));
            if (this.manager.Layout != null && this.manager.Layout.RootPanel != null)
                root.Add(Write(this.manager.Layout.RootPanel));
            new XDocument(root).Save(filepath);
        }

        private static XElement Write(ILayoutElement element)
        {
            XElement xml = new XElement(element.GetType().Name);

            if (element is LayoutPanel panel)
                xml.SetAttributeValue(nameof(LayoutPanel.Orientation), panel.Orientation.ToString());
            if (element is ILayoutPositionableElement positionable)
            {
                // Only DockWidth is kept here, while AvalonDock also writes DockHeight and the
                // minimum sizes of positionable elements.
                xml.SetAttributeValue(nameof(ILayoutPositionableElement.DockWidth), LengthConverter.ConvertToInvariantString(positionable.DockWidth));
            }
            if (element is LayoutContent content)
            {
                xml.SetAttributeValue(nameof(LayoutContent.ContentId), content.ContentId);
                xml.SetAttributeValue(nameof(LayoutContent.Title), content.Title);
                xml.SetAttributeValue(nameof(LayoutContent.IsSelected), content.IsSelected);
                if (content is LayoutAnchorable anchorable)
                    xml.SetAttributeValue(nameof(LayoutAnchorable.IsVisible), anchorable.IsVisible);
            }

            if (element is ILayoutContainer container)
            {
                foreach (var child in container.Children)
                    xml.Add(Write(child));
            }
            return xml;
        }

        #endregion

        #region Loading

        /// <summary>Loads a layout from a file into the manager</summary>
        public void Deserialize(string filepath)
        {
            XElement root = XDocument.Load(filepath).Root;
            // A file with another root gives InvalidDataException in this stub, whereas
            // AvalonDock's serializer, built on XmlSerializer, fails with
            // InvalidOperationException.
            if (root == null || root.Name.LocalName != nameof(LayoutRoot))
                throw new InvalidDataException("The file does not hold a docking layout");

            LayoutRoot layout = new LayoutRoot();
            XElement panelXml = root.Elements().FirstOrDefault();
            layout.RootPanel = panelXml == null ? new LayoutPanel() : (Read(panelXml) as LayoutPanel ?? new LayoutPanel());

            // Give the loaded contents their models
            foreach (var content in layout.Descendents().OfType<LayoutContent>().ToList())
            {
                LayoutSerializationCallbackEventArgs args = new LayoutSerializationCallbackEventArgs(content);
                this.LayoutSerializationCallback?.Invoke(this, args);

                if (args.Cancel || args.Content == null)
                    (content.Parent as LayoutElement)?.RemoveChild(content);
                else
                    content.Content = args.Content;
            }

            this.manager.Layout = layout;
        }

        private static ILayoutElement Read(XElement xml)
        {
            ILayoutElement element;
            switch (xml.Name.LocalName)
            {
                case nameof(LayoutPanel): element = new LayoutPanel(); break;
                case nameof(LayoutDocumentPane): element = new LayoutDocumentPane(); break;
                case nameof(LayoutAnchorablePane): element = new LayoutAnchorablePane(); break;
                case nameof(LayoutDocument): element = new LayoutDocument(); break;
                case nameof(LayoutAnchorable): element = new LayoutAnchorable(); break;
                default: return null;
            }

            if (element is LayoutPanel panel)
            {
                Orientation orientation;
                if (Enum.TryParse((string)xml.Attribute(nameof(LayoutPanel.Orientation)), out orientation))
                    panel.Orientation = orientation;
            }
            if (element is ILayoutPositionableElement positionable)
            {
                positionable.DockWidth = ReadLength(xml, nameof(ILayoutPositionableElement.DockWidth), positionable.DockWidth);
            }

            foreach (var childXml in xml.Elements())
            {
                ILayoutElement child = Read(childXml);
                if (child == null)
                    continue;
                if (element is LayoutPanel parentPanel && child is ILayoutPanelElement panelChild)
                    parentPanel.Children.Add(panelChild);
                else if (element is LayoutDocumentPane documentPane && child is LayoutContent content)
                    documentPane.Children.Add(content);
                else if (element is LayoutAnchorablePane anchorablePane && child is LayoutAnchorable anchorable)
                    anchorablePane.Children.Add(anchorable);
                else
                    continue;

                // Selected once it stands in its pane, which then deselects the others
                if (child is LayoutContent childContent && ((bool?)childXml.Attribute(nameof(LayoutContent.IsSelected)) ?? false))
                    childContent.IsSelected = true;
            }

            if (element is LayoutContent loaded)
            {
                loaded.ContentId = (string)xml.Attribute(nameof(LayoutContent.ContentId));
                loaded.Title = (string)xml.Attribute(nameof(LayoutContent.Title));
                if (loaded is LayoutAnchorable anchorable)
                    anchorable.IsVisible = (bool?)xml.Attribute(nameof(LayoutAnchorable.IsVisible)) ?? true;
            }
            return element;
        }

        private static GridLength ReadLength(XElement xml, string name, GridLength fallback)
        {
            string text = (string)xml.Attribute(name);
            if (string.IsNullOrEmpty(text))
                return fallback;
            try
            {
                return (GridLength)LengthConverter.ConvertFromInvariantString(text);
            }
            catch (FormatException)
            {
                return fallback;
            }
        }

        #endregion
    }
}
