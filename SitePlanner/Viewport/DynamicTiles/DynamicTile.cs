/*
 * Event delegate passing the sender and DataChangedEventArgs on data changes.
 */
using System.Windows;

namespace SitePlanner.Viewport.DynamicTiles
{
    public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs e);
}
