// Stand-in for the outside ribbon library Fluent: one page of the backstage.
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    /// <summary>
    /// A page of a <see cref="BackstageTabControl"/>: its <see cref="HeaderedContentControl.Header"/> is listed on
    /// the left, its content is shown while it is selected.
    /// </summary>
    public class BackstageTabItem : TabItem
    {
        static BackstageTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BackstageTabItem), new FrameworkPropertyMetadata(typeof(BackstageTabItem)));
        }
    }
}
