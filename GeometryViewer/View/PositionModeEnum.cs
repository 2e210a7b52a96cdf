/*
 * Choices for how position, rotation and scale input is interpreted, one enum per kind.
 */
namespace GeometryViewer.View
{
    public enum PositionModeEnum
    {
        Relative2D,
        Relative,
        Absolute
    }
    public enum RotateModeEnum
    {
        ViewRotation,
        Absolute,
        FromTo
    }

    public enum ScaleModeEnum
    {
        Uniform,
        Uniform2D,
        NonUniform
    }
}
