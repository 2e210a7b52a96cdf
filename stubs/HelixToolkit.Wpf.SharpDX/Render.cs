// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: wrappers of Direct3D objects. The stand-in creates no
// device, so none of them is ever made; they are the types that a render core's code names.
namespace HelixToolkit.Wpf.SharpDX.Render
{
    /// <summary>
    /// The device context a render core draws with.
    /// </summary>
    public class DeviceContextProxy
    {
    }

    /// <summary>
    /// The buffers a viewport renders into.
    /// </summary>
    public interface IRenderBufferProxy
    {
        ShaderResourceViewProxy DepthStencilBuffer { get; }
    }

    /// <summary>
    /// A Direct3D resource with its views.
    /// </summary>
    public class ShaderResourceViewProxy
    {
        public global::SharpDX.Direct3D11.Resource Resource { get; }
    }
}
