/*
 * Mesh render core that reads the depth under MouseClickPoint back from the GPU on a frame flagged
 * by SamplePointNextFrame. OnRender copies the scene's depth-stencil buffer into a texture a
 * shader can read and writes the click position into a constant buffer. It then runs a one-group
 * compute shader that writes into a structured buffer, copies that buffer to a staging buffer and
 * reads its first float on the CPU. SetupDX11Buffers creates the GPU resources lazily and rebuilds
 * them when the depth buffer's layout changes; DisposeBuffers frees them on detach. The
 * constructor registers the core on the communicator, which is then handed the point as normalized
 * device coordinates through OnReturnNDCPoint.
 */
using HelixToolkit.Wpf.SharpDX;
using HelixToolkit.Wpf.SharpDX.Core;
using HelixToolkit.Wpf.SharpDX.Model.Scene;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SitePlanner.Viewport.Materials;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Media3D;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;

namespace SitePlanner.Viewport
{
    public class DepthRenderCore : MeshRenderCore
    {
        /// <summary>
        /// Read as pixels in depth-buffer space with Y growing downward, because OnRender divides
        /// it by the buffer's width and height and flips Y.
        /// </summary>
        public Point MouseClickPoint
        {
            get;
            set;
        }    

        /// <summary>
        /// Requests a single sample. OnRender clears it before the callback, so each request yields
        /// at most one result.
        /// </summary>
        public bool SamplePointNextFrame
        {
            get;
            set;
        }

        private UnorderedAccessView resultAccessView;
        /// <summary>
        /// Set by SetupDX11Buffers once every resource exists and cleared by DisposeBuffers, so the
        /// next sampled frame rebuilds them.
        /// </summary>
        private bool buffersInitialized;
        private ComputeShader computeShader;

        /// <summary>
        /// Holds a copy of the depth buffer with the same size and sample layout, since
        /// CopyResource needs matching dimensions.
        /// </summary>
        private Texture2D copyDepth;


        private Buffer constantsBuffer;

        private Buffer resultBuffer;
        /// <summary>
        /// Lets the CPU read results, because resultBuffer has no CPU access.
        /// </summary>
        private Buffer stagingBuffer;

        private ShaderResourceView depthResourceView;

        private DepthRenderCoreCommunicator communicator;

        public DepthRenderCore(DepthRenderCoreCommunicator communicator)
        {
            this.communicator = communicator;
            // Gives the communicator a reference back to this core.
            communicator.Core = this;
        }

        protected override bool OnAttach(IRenderTechnique technique)
        {
            return base.OnAttach(technique);
        }

        protected override void OnDetach()
        {
            DisposeBuffers();
            base.OnDetach();
        }

        private void DisposeBuffers()
        {
            // Utilities.Dispose also nulls each field, so the next setup starts from empty fields.
            SharpDX.Utilities.Dispose(ref resultAccessView);
            SharpDX.Utilities.Dispose(ref depthResourceView);
            SharpDX.Utilities.Dispose(ref stagingBuffer);
            SharpDX.Utilities.Dispose(ref resultBuffer);
            SharpDX.Utilities.Dispose(ref constantsBuffer);
            SharpDX.Utilities.Dispose(ref copyDepth);
            SharpDX.Utilities.Dispose(ref computeShader);
            buffersInitialized = false;
        }
        protected override void OnRender(RenderContext context, HelixToolkit.Wpf.SharpDX.Render.DeviceContextProxy deviceContext)
        {
            if (SamplePointNextFrame)
            {
                // Fetched again on each sampled frame so that any resize of the render target is
                // seen.
                Texture2D depthBuffer = context.RenderHost.RenderBuffer.DepthStencilBuffer.Resource.QueryInterface<Texture2D>();

                // Resources are created on the first sampled frame and again whenever the depth
                // buffer's width, height or sample layout no longer matches the copy texture.
                bool sizeChanged = copyDepth != null
                    && (copyDepth.Description.Width != depthBuffer.Description.Width
                        || copyDepth.Description.Height != depthBuffer.Description.Height
                        || copyDepth.Description.SampleDescription.Count != depthBuffer.Description.SampleDescription.Count
                        || copyDepth.Description.SampleDescription.Quality != depthBuffer.Description.SampleDescription.Quality);
                // Passing sizeChanged forces a rebuild of the resources, because CopyResource
                // below fails if the copy texture no longer matches the depth buffer.
                SetupDX11Buffers(Device, depthBuffer.Description.Width, depthBuffer.Description.Height, depthBuffer.Description.SampleDescription, sizeChanged);

                Device device = this.Device;

                device.ImmediateContext.CopyResource(depthBuffer, copyDepth);

                //constants
                SharpDX.DataStream constantBufferStream;
                // WriteDiscard hands back fresh memory for the dynamic buffer. Only X and Y are
                // written, each as a 32-bit float.
                device.ImmediateContext.MapSubresource(constantsBuffer, 0, MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None, out constantBufferStream);

                using (BinaryWriter writer = new BinaryWriter(constantBufferStream))
                {
                    writer.Write((float)MouseClickPoint.X);
                    writer.Write((float)MouseClickPoint.Y);
                }

                // Unmapped before the buffer is bound, as a mapped resource cannot be used by the
                // GPU.
                device.ImmediateContext.UnmapSubresource(constantsBuffer, 0);

                device.ImmediateContext.ComputeShader.Set(computeShader);

                device.ImmediateContext.ComputeShader.SetConstantBuffer(0, this.constantsBuffer);
                device.ImmediateContext.ComputeShader.SetShaderResource(0, depthResourceView);

                device.ImmediateContext.ComputeShader.SetUnorderedAccessView(0, resultAccessView);

                // One thread group is enough, because a single point is sampled.
                device.ImmediateContext.Dispatch(1, 1, 1);

                device.ImmediateContext.ComputeShader.Set(null);

                // Moves the shader output into the CPU-readable staging buffer.
                device.ImmediateContext.CopyResource(resultBuffer, stagingBuffer);

                float result = 0.0f;
                SharpDX.DataStream resultBufferStream;
                // A Read map on a staging buffer waits until the GPU has finished the copy, so
                // this stalls the frame until the result is ready.
                device.ImmediateContext.MapSubresource(stagingBuffer, 0, MapMode.Read, SharpDX.Direct3D11.MapFlags.None, out resultBufferStream);

                //since the target is a single value, we can use the first entry
                using (BinaryReader reader = new BinaryReader(resultBufferStream))
                {
                    result = reader.ReadSingle();
                }



                device.ImmediateContext.UnmapSubresource(stagingBuffer, 0);

                // Maps pixels to NDC. For example, a click at (200, 150) on an 800×600 buffer
                // gives X = 200/800*2-1 = -0.5 and Y = (1-150/600)*2-1 = 0.5. Z is the sampled
                // depth and W is 1.
                Point4D returnPoint = new Point4D(
                    ((float)MouseClickPoint.X / depthBuffer.Description.Width * 2 - 1),
                    (1 - (float)MouseClickPoint.Y / depthBuffer.Description.Height) * 2 - 1,
                    result,
                    1.0);


                //reset
                this.SamplePointNextFrame = false;
                // The flag is already cleared, so the handler can set it again to request another
                // sample.
                communicator.OnReturnNDCPoint(returnPoint);
            }
        }


        /// <summary>
        /// sampleDesc is copied into the copy texture so that its sample layout matches the depth
        /// buffer for CopyResource.
        /// </summary>
        private void SetupDX11Buffers(Device device, int width, int height, SampleDescription sampleDesc, bool sizeChanged = false)
        {

            // Runs on first use or on a layout change. Old resources are disposed first so that
            // none leak.
            if (!buffersInitialized | sizeChanged)
            {
                DisposeBuffers();
                //create the compute shader, which samples the point
                computeShader = new ComputeShader(device, ShaderHelper.LoadShaderCode("SitePlanner.Viewport.Materials.Shader.csSampleDepth.cso"));

                // The typeless 32-bit-depth-plus-stencil layout matches a D32_S8X24 depth buffer,
                // and it lets the view below read only the float depth part.
                copyDepth = new Texture2D(device, new Texture2DDescription
                {
                    Format = SharpDX.DXGI.Format.R32G8X24_Typeless,
                    MipLevels = 1,
                    ArraySize = 1,
                    BindFlags = BindFlags.ShaderResource,
                    CpuAccessFlags = CpuAccessFlags.None,
                    Height = height,
                    Width = width,
                    OptionFlags = ResourceOptionFlags.None,
                    SampleDescription = sampleDesc,
                    Usage = ResourceUsage.Default,
                });

                //constant buffer
                constantsBuffer = Buffer.Create(device, new float[4], new BufferDescription()
                {
                    BindFlags = BindFlags.ConstantBuffer,
                    CpuAccessFlags = CpuAccessFlags.Write,
                    OptionFlags = ResourceOptionFlags.None,
                    SizeInBytes = 4 * sizeof(float),
                    StructureByteStride = sizeof(float),
                    Usage = ResourceUsage.Dynamic
                });

                //send and receive buffer
                resultBuffer = Buffer.Create(device, new float[4], new BufferDescription()
                {
                    BindFlags = BindFlags.UnorderedAccess | BindFlags.ShaderResource,
                    CpuAccessFlags = CpuAccessFlags.None, //gpu only buffer
                    OptionFlags = ResourceOptionFlags.BufferStructured,
                    SizeInBytes = 4 * sizeof(float),
                    StructureByteStride = sizeof(float),
                    Usage = ResourceUsage.Default
                });

                // Takes its size and stride from resultBuffer, so CopyResource between the two is
                // valid.
                stagingBuffer = Buffer.Create(device, new float[4], new BufferDescription()
                {
                    BindFlags = BindFlags.None,
                    CpuAccessFlags = CpuAccessFlags.Read, //have to create a separate staging buffer, because it is GPU only by default
                    OptionFlags = ResourceOptionFlags.None,
                    SizeInBytes = resultBuffer.Description.SizeInBytes,
                    StructureByteStride = resultBuffer.Description.StructureByteStride,
                    Usage = ResourceUsage.Staging
                });


                // Exposes only the 32-bit float depth channel of the copy and leaves out the
                // stencil bits.
                ShaderResourceViewDescription depthShaderDescription = new ShaderResourceViewDescription
                {
                    Format = SharpDX.DXGI.Format.R32_Float_X8X24_Typeless,
                    Dimension = ShaderResourceViewDimension.Texture2DMultisampled,
                    Texture2D = { MipLevels = 1 }
                };
                depthResourceView = new ShaderResourceView(device, copyDepth, depthShaderDescription);

                

                // The element count is 16 bytes / 4-byte stride = 4 elements, which covers the
                // whole result buffer.
                UnorderedAccessViewDescription unorderedAccessViewDescription = new UnorderedAccessViewDescription
                {
                    Format = SharpDX.DXGI.Format.Unknown,
                    Dimension = UnorderedAccessViewDimension.Buffer,
                    Buffer =
                    {
                        FirstElement = 0,
                        ElementCount = resultBuffer.Description.SizeInBytes / resultBuffer.Description.StructureByteStride, // size in bytes / size of single entry (structure size)
                    }
                };
                resultAccessView = new UnorderedAccessView(device, resultBuffer, unorderedAccessViewDescription);

                buffersInitialized = true;
                sizeChanged = false;
            }
        }
    }
}
