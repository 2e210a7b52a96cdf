// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: the scene-graph nodes behind the WPF elements. They
// keep the element and the technique choice; the stand-in never attaches them to a device.
using System;
using HelixToolkit.Wpf.SharpDX.Core;

namespace HelixToolkit.Wpf.SharpDX.Model.Scene
{
    /// <summary>
    /// The node of one element in the scene.
    /// </summary>
    public class SceneNode
    {
        private RenderCore renderCore;

        /// <summary>The element this node belongs to.</summary>
        public object WrapperSource { get; internal set; }

        /// <summary>
        /// Chooses the technique from the host when the node is attached; null leaves the default technique.
        /// </summary>
        public Func<IRenderHost, IRenderTechnique> OnSetRenderTechnique { get; set; }

        /// <summary>The render core of the node, created on first use.</summary>
        public RenderCore RenderCore
        {
            get { return renderCore ?? (renderCore = OnCreateRenderCore()); }
        }

        protected virtual RenderCore OnCreateRenderCore()
        {
            return new RenderCore();
        }
    }

    /// <summary>
    /// The node of a mesh model.
    /// </summary>
    public class MeshNode : SceneNode
    {
        protected override RenderCore OnCreateRenderCore()
        {
            return new MeshRenderCore();
        }
    }
}
