// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: the per-viewport render state. The matrices are
// computed from the viewport's camera and size; there is no device and nothing is drawn.
using System;
using SharpDX;
using HelixToolkit.Wpf.SharpDX.Render;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// The matrices that place the scene of a viewport on the screen.
    /// </summary>
    public class RenderContext
    {
        private readonly Viewport3DX viewport;

        public RenderContext(Viewport3DX viewport)
        {
            this.viewport = viewport ?? throw new ArgumentNullException(nameof(viewport));
            RenderHost = new ViewportRenderHost(viewport);
        }

        public IRenderHost RenderHost { get; }

        /// <summary>Viewport width in pixels (1 before the first layout).</summary>
        public float ActualWidth { get { return viewport.ActualWidth > 0 ? (float)viewport.ActualWidth : 1f; } }
        /// <summary>Viewport height in pixels (1 before the first layout).</summary>
        public float ActualHeight { get { return viewport.ActualHeight > 0 ? (float)viewport.ActualHeight : 1f; } }

        /// <summary>World to camera space.</summary>
        public Matrix ViewMatrix { get { return viewport.Camera != null ? viewport.Camera.CreateViewMatrix() : Matrix.Identity; } }

        /// <summary>Camera space to clip space.</summary>
        public Matrix ProjectionMatrix
        {
            get { return viewport.Camera != null ? viewport.Camera.CreateProjectionMatrix(ActualWidth / ActualHeight) : Matrix.Identity; }
        }

        /// <summary>
        /// Normalized device coordinates to pixels: x from -1..1 to 0..width, y from 1..-1 to 0..height.
        /// </summary>
        public Matrix ViewportMatrix
        {
            get
            {
                float w = ActualWidth / 2, h = ActualHeight / 2;
                return new Matrix(w, 0, 0, 0, 0, -h, 0, 0, 0, 0, 1, 0, w, h, 0, 1);
            }
        }

        /// <summary>World space to pixels (with the perspective division done by TransformCoordinate).</summary>
        public Matrix ScreenViewProjectionMatrix { get { return ViewMatrix * ProjectionMatrix * ViewportMatrix; } }
    }

    /// <summary>
    /// What a render core can reach of its host.
    /// </summary>
    public interface IRenderHost
    {
        IEffectsManager EffectsManager { get; }
        /// <summary>The render target buffers; null while no device exists (always, in the stand-in).</summary>
        IRenderBufferProxy RenderBuffer { get; }
    }

    internal class ViewportRenderHost : IRenderHost
    {
        private readonly Viewport3DX viewport;

        public ViewportRenderHost(Viewport3DX viewport)
        {
            this.viewport = viewport;
        }

        public IEffectsManager EffectsManager { get { return viewport.EffectsManager; } }

        // No Direct3D device is created by the stand-in, so there are no buffers.
        public IRenderBufferProxy RenderBuffer { get { return null; } }
    }
}
