// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: render cores, the part of a node that would draw it.
// The stand-in has no device and never renders a frame, so OnRender is not called.
using HelixToolkit.Wpf.SharpDX.Render;

namespace HelixToolkit.Wpf.SharpDX.Core
{
    /// <summary>
    /// Draws one scene node with the technique it was attached with.
    /// </summary>
    public class RenderCore
    {
        /// <summary>The Direct3D device; null, since the stand-in creates none.</summary>
        public global::SharpDX.Direct3D11.Device Device { get; }

        protected virtual bool OnAttach(IRenderTechnique technique)
        {
            return true;
        }

        protected virtual void OnDetach()
        {
        }

        /// <summary>
        /// Draws the node for one frame. Nothing is drawn by the stand-in.
        /// </summary>
        protected virtual void OnRender(RenderContext context, DeviceContextProxy deviceContext)
        {
        }
    }

    /// <summary>
    /// Draws a mesh.
    /// </summary>
    public class MeshRenderCore : RenderCore
    {
    }
}
