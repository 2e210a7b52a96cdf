/*
 * Position modes, relative per direction or absolute, and one rotate mode.
 */
namespace SitePlanner.Viewport.DimensionInputWindow
{
    public enum PositionModeEnum
    {
        RelativeNorth, RelativeEast, Relative, Absolute
    }

    public enum RotateModeEnum
    {
        Relative
    }
}
