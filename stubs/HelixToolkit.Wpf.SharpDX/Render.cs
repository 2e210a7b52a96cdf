// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: wrappers of Direct3D objects. The stand-in creates no
// device, so these only carry what a renderer would hand over.
namespace HelixToolkit.Wpf.SharpDX.Render
{
    /// <summary>
    /// The device context a render core draws with.
    /// </summary>
    public class DeviceContextProxy
    {
        public DeviceContextProxy(global::SharpDX.Direct3D11.DeviceContext context)
        {
            Context = context;
        }

        public global::SharpDX.Direct3D11.DeviceContext Context { get; }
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
        public ShaderResourceViewProxy(global::SharpDX.Direct3D11.Resource resource)
        {
            Resource = resource;
        }

        public global::SharpDX.Direct3D11.Resource Resource { get; }
    }
}
