// Stand-in for the outside docking library Xceed.Wpf.AvalonDock: saves the layout of a docking manager as XML and loads
// it again.
using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// each content gets the model of the content with the same ContentId in the current layout, which
    /// <see cref="LayoutSerializationCallback"/> can replace.
    /// </summary>
    public class XmlLayoutSerializer
    {
        private static readonly GridLengthConverter LengthConverter = new GridLengthConverter();

        /// <summary>
        /// Creates a serializer for a docking manager
        /// </summary>
        public XmlLayoutSerializer(DockingManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));
            this.Manager = manager;
        }

        /// <summary>The docking manager whose layout is saved or loaded</summary>
        public DockingManager Manager { get; private set; }

        /// <summary>Raised for every content of a layout being loaded, to give it its model</summary>
        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        #region Saving

        /// <summary>Saves the layout into a file</summary>
        public void Serialize(string filepath)
        {
            using (var stream = File.Create(filepath))
                this.Serialize(stream);
        }

        /// <summary>Saves the layout into a stream</summary>
        public void Serialize(Stream stream)
        {
            XElement root = new XElement(nameof(LayoutRoot));
            if (this.Manager.Layout != null && this.Manager.Layout.RootPanel != null)
                root.Add(Write(this.Manager.Layout.RootPanel));
            new XDocument(root).Save(stream);
        }

        private static XElement Write(ILayoutElement element)
        {
            XElement xml = new XElement(element.GetType().Name);

            if (element is ILayoutOrientableGroup group)
                xml.SetAttributeValue(nameof(LayoutOrientableGroup.Orientation), group.Orientation.ToString());
            if (element is ILayoutPositionableElement positionable)
            {
                xml.SetAttributeValue(nameof(ILayoutPositionableElement.DockWidth), LengthConverter.ConvertToInvariantString(positionable.DockWidth));
                xml.SetAttributeValue(nameof(ILayoutPositionableElement.DockHeight), LengthConverter.ConvertToInvariantString(positionable.DockHeight));
            }
            if (element is LayoutContent content)
            {
                xml.SetAttributeValue(nameof(LayoutContent.ContentId), content.ContentId);
                xml.SetAttributeValue(nameof(LayoutContent.Title), content.Title);
                xml.SetAttributeValue(nameof(LayoutContent.IsSelected), content.IsSelected);
                xml.SetAttributeValue(nameof(LayoutContent.CanClose), content.CanClose);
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
            using (var stream = File.OpenRead(filepath))
                this.Deserialize(stream);
        }

        /// <summary>Loads a layout from a stream into the manager</summary>
        public void Deserialize(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            if (root == null || root.Name.LocalName != nameof(LayoutRoot))
                throw new InvalidDataException("The file does not hold a docking layout");

            LayoutRoot layout = new LayoutRoot();
            XElement panelXml = root.Elements().FirstOrDefault();
            layout.RootPanel = panelXml == null ? new LayoutPanel() : (Read(panelXml) as LayoutPanel ?? new LayoutPanel());

            // Give the loaded contents their models
            List<LayoutContent> current = this.Manager.Layout == null ? new List<LayoutContent>()
                : this.Manager.Layout.Descendents().OfType<LayoutContent>().ToList();
            foreach (var content in layout.Descendents().OfType<LayoutContent>().ToList())
            {
                LayoutContent previous = content.ContentId == null ? null : current.FirstOrDefault(x => x.ContentId == content.ContentId);
                LayoutSerializationCallbackEventArgs args = new LayoutSerializationCallbackEventArgs(content, previous == null ? null : previous.Content);
                this.LayoutSerializationCallback?.Invoke(this, args);

                if (args.Cancel || args.Content == null)
                    (content.Parent as LayoutElement)?.RemoveChild(content);
                else
                    content.Content = args.Content;
            }

            this.Manager.Layout = layout;
        }

        private static ILayoutElement Read(XElement xml)
        {
            ILayoutElement element;
            switch (xml.Name.LocalName)
            {
                case nameof(LayoutPanel): element = new LayoutPanel(); break;
                case nameof(LayoutDocumentPaneGroup): element = new LayoutDocumentPaneGroup(); break;
                case nameof(LayoutAnchorablePaneGroup): element = new LayoutAnchorablePaneGroup(); break;
                case nameof(LayoutDocumentPane): element = new LayoutDocumentPane(); break;
                case nameof(LayoutAnchorablePane): element = new LayoutAnchorablePane(); break;
                case nameof(LayoutDocument): element = new LayoutDocument(); break;
                case nameof(LayoutAnchorable): element = new LayoutAnchorable(); break;
                default: return null;
            }

            if (element is LayoutOrientableGroup group)
            {
                Orientation orientation;
                if (Enum.TryParse((string)xml.Attribute(nameof(LayoutOrientableGroup.Orientation)), out orientation))
                    group.Orientation = orientation;
            }
            if (element is ILayoutPositionableElement positionable)
            {
                positionable.DockWidth = ReadLength(xml, nameof(ILayoutPositionableElement.DockWidth), positionable.DockWidth);
                positionable.DockHeight = ReadLength(xml, nameof(ILayoutPositionableElement.DockHeight), positionable.DockHeight);
            }

            foreach (var childXml in xml.Elements())
            {
                ILayoutElement child = Read(childXml);
                if (child == null)
                    continue;
                if (element is LayoutOrientableGroup parentGroup && child is ILayoutPanelElement panelChild)
                    parentGroup.Children.Add(panelChild);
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
                loaded.CanClose = (bool?)xml.Attribute(nameof(LayoutContent.CanClose)) ?? loaded.CanClose;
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
