// Stand-in for the outside ribbon library Fluent: galleries, list boxes whose items wrap in rows.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// A gallery: a <see cref="ListBox"/> (ItemsSource, ItemTemplate, SelectedItem) whose items wrap in rows.
    /// </summary>
    public class Gallery : ListBox
    {
        /// <summary>
        /// Creates an empty gallery
        /// </summary>
        public Gallery()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(WrapPanel));
            panel.SetValue(WrapPanel.OrientationProperty, Orientation.Horizontal);
            this.ItemsPanel = new ItemsPanelTemplate(panel);
            ScrollViewer.SetHorizontalScrollBarVisibility(this, ScrollBarVisibility.Disabled);
        }

        /// <summary>
        /// Data items get a <see cref="GalleryItem"/>
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GalleryItem();
        }

        /// <summary>
        /// Gallery items are their own containers
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ListBoxItem;
        }
    }

    /// <summary>
    /// A gallery shown inside a ribbon group, with the caption and icons of a ribbon control.
    /// </summary>
    public class InRibbonGallery : Gallery
    {
        public static readonly DependencyProperty HeaderProperty = RibbonProperties.HeaderProperty.AddOwner(typeof(InRibbonGallery));
        public static readonly DependencyProperty IconProperty = RibbonProperties.IconProperty.AddOwner(typeof(InRibbonGallery));
        public static readonly DependencyProperty LargeIconProperty = RibbonProperties.LargeIconProperty.AddOwner(typeof(InRibbonGallery));

        /// <summary>
        /// Creates an empty in-ribbon gallery
        /// </summary>
        public InRibbonGallery()
        {
            this.MaxHeight = 66;
        }

        /// <summary>Caption of the control</summary>
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }
        /// <summary>Small icon (ImageSource, image path or visual)</summary>
        public object Icon { get { return GetValue(IconProperty); } set { SetValue(IconProperty, value); } }
        /// <summary>Large icon (ImageSource, image path or visual)</summary>
        public object LargeIcon { get { return GetValue(LargeIconProperty); } set { SetValue(LargeIconProperty, value); } }
    }

    /// <summary>
    /// An item of a <see cref="Gallery"/>: a <see cref="ListBoxItem"/>.
    /// </summary>
    public class GalleryItem : ListBoxItem
    {
    }
}
