/*
 * Interaction modes: none, transforming, or placing the reference point.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Media.Media3D;

namespace SitePlanner.Viewport.Operations
{
    public enum TransformInteractionModeEnum
    {
        None,
        Transform,
        SetReferencePoint
    }
}
