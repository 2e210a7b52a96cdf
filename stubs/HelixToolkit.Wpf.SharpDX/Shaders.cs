// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: descriptions of shaders, passes and techniques. Techniques
// and passes are kept as given; nothing is compiled or drawn, so shaders and input layouts keep nothing, and the built-in
// shader byte codes are blank placeholders.
using System.Collections.Generic;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace HelixToolkit.Wpf.SharpDX.Shaders
{
    /// <summary>Reads the resource bindings of a shader's byte code (none in the stand-in).</summary>
    public class ShaderReflector
    {
    }

    /// <summary>
    /// One compiled shader: name, stage and byte code.
    /// </summary>
    public class ShaderDescription
    {
        public ShaderDescription(string name, ShaderStage type, ShaderReflector reflector, byte[] byteCode)
        {
        }
    }

    /// <summary>
    /// The vertex layout of a technique, checked against a vertex shader's byte code.
    /// </summary>
    public class InputLayoutDescription
    {
        public InputLayoutDescription(byte[] shaderByteCode, InputElement[] elements, string name)
        {
        }
    }

    /// <summary>
    /// One pass of a technique: its shaders and pipeline states.
    /// </summary>
    public class ShaderPassDescription
    {
        public ShaderPassDescription(string name)
        {
        }

        public IList<ShaderDescription> ShaderList { get; set; }
        public BlendStateDescription? BlendStateDescription { get; set; }
        public DepthStencilStateDescription? DepthStencilStateDescription { get; set; }
        public PrimitiveTopology Topology { get; set; } = PrimitiveTopology.Undefined;
    }

    /// <summary>
    /// A named technique: its vertex layout and passes.
    /// </summary>
    public class TechniqueDescription
    {
        public TechniqueDescription(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public InputLayoutDescription InputLayoutDescription { get; set; }
        public IList<ShaderPassDescription> PassDescriptions { get; set; }
    }

    /// <summary>Byte codes of the built-in vertex shaders (blank placeholders).</summary>
    public static class DefaultVSShaderByteCodes
    {
        public static readonly byte[] VSMeshDefault = new byte[0];
    }

    /// <summary>Built-in vertex shaders.</summary>
    public static class DefaultVSShaderDescriptions
    {
        public static readonly ShaderDescription VSMeshDefault = new ShaderDescription(nameof(VSMeshDefault), ShaderStage.Vertex,
            new ShaderReflector(), DefaultVSShaderByteCodes.VSMeshDefault);
    }

    /// <summary>Built-in pixel shaders (blank placeholder byte codes).</summary>
    public static class DefaultPSShaderDescriptions
    {
        public static readonly ShaderDescription PSMeshBlinnPhong = new ShaderDescription(nameof(PSMeshBlinnPhong), ShaderStage.Pixel,
            new ShaderReflector(), new byte[0]);
    }

    /// <summary>Vertex layouts of the built-in shaders.</summary>
    public static class DefaultInputLayout
    {
        /// <summary>Mesh vertex: position, normal, tangent, bitangent, texture coordinate, colour.</summary>
        public static readonly InputElement[] VSInput =
        {
            new InputElement("POSITION", 0, Format.R32G32B32A32_Float, InputElement.AppendAligned, 0),
            new InputElement("NORMAL", 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0),
            new InputElement("TANGENT", 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0),
            new InputElement("BINORMAL", 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0),
            new InputElement("TEXCOORD", 0, Format.R32G32_Float, InputElement.AppendAligned, 1),
            new InputElement("COLOR", 0, Format.R32G32B32A32_Float, InputElement.AppendAligned, 2),
        };
    }

    /// <summary>Built-in blend states.</summary>
    public static class DefaultBlendStateDescriptions
    {
        /// <summary>Blends by source alpha: result = src * a + dest * (1 - a).</summary>
        public static readonly BlendStateDescription BSAlphaBlend = CreateAlphaBlend();

        private static BlendStateDescription CreateAlphaBlend()
        {
            var description = BlendStateDescription.Default();
            description.RenderTarget[0].IsBlendEnabled = true;
            description.RenderTarget[0].SourceBlend = BlendOption.SourceAlpha;
            description.RenderTarget[0].DestinationBlend = BlendOption.InverseSourceAlpha;
            description.RenderTarget[0].BlendOperation = BlendOperation.Add;
            description.RenderTarget[0].SourceAlphaBlend = BlendOption.One;
            description.RenderTarget[0].DestinationAlphaBlend = BlendOption.InverseSourceAlpha;
            description.RenderTarget[0].AlphaBlendOperation = BlendOperation.Add;
            description.RenderTarget[0].RenderTargetWriteMask = ColorWriteMaskFlags.All;
            return description;
        }
    }

    /// <summary>Built-in depth/stencil states.</summary>
    public static class DefaultDepthStencilDescriptions
    {
        /// <summary>Depth test "less or equal" with depth writes, no stencil.</summary>
        public static readonly DepthStencilStateDescription DSSDepthLessEqual = new DepthStencilStateDescription
        {
            IsDepthEnabled = true,
            DepthWriteMask = DepthWriteMask.All,
            DepthComparison = Comparison.LessEqual,
            IsStencilEnabled = false,
        };
    }
}
