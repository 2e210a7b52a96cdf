/*
 * Mesh scene node that holds the communicator it is built with and passes it to the
 * DepthRenderCore it creates, so the model, node and render core share one communicator.
 */
using HelixToolkit.Wpf.SharpDX;
using HelixToolkit.Wpf.SharpDX.Core;
using HelixToolkit.Wpf.SharpDX.Model.Scene;
using SharpDX;
using System.Runtime.CompilerServices;
using Device = SharpDX.Direct3D11.Device;

namespace SitePlanner.Viewport
{
    public class DepthNode : MeshNode
    {
        public DepthRenderCoreCommunicator Communicator
        {
            get;
            set;
        }    

        public DepthNode(DepthRenderCoreCommunicator communicator)
        {
            Communicator = communicator;
        }

        protected override RenderCore OnCreateRenderCore()
        {
            return new DepthRenderCore(Communicator);
        }
    }
}
