/*
 * Swaps in a DepthNode as this mesh model's scene node, handing it the DepthRenderCoreCommunicator
 * made in the constructor. The node keeps that instance, so setting Communicator later does not
 * reach a node that already exists.
 */
using HelixToolkit.Wpf.SharpDX.Model.Scene;
using System.Windows;

namespace SitePlanner.Viewport
{
    public class DepthMeshGeometryModel3D : HelixToolkit.Wpf.SharpDX.MeshGeometryModel3D
    {
        private DepthNode node;
        public DepthRenderCoreCommunicator Communicator
        {
            get;
            set;
        }    

        public DepthMeshGeometryModel3D()
        {
            Communicator = new DepthRenderCoreCommunicator();
        }

        protected override SceneNode OnCreateSceneNode()
        {
            node = new DepthNode(Communicator);
            return node;
        }   
    }
}
