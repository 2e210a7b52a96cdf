/*
 * States of a viewport transform interaction: idle, transforming, or setting a reference point.
 */
namespace GeometryViewer.View.Viewport
{
    public enum TransformInteractionModeEnum
    {
        None,
        Transform,
        SetReferencePoint
    }
}
