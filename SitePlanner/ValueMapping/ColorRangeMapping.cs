/*
 * Event delegates, carrying only the sender, for parameter changes.
 */
namespace SitePlanner.ValueMapping
{
    public delegate void ColorMapParameterChangedEventHandler(object sender);

    public delegate void ValuePrefilterParameterChangedEventHandler(object sender);
}
