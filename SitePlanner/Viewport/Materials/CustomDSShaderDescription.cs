/*
 * Holds one Direct3D domain-stage shader description for terrain tessellation, whose compiled
 * shader code is loaded by name when the class first initializes.
 */
using HelixToolkit.Wpf.SharpDX.Shaders;

namespace SitePlanner.Viewport.Materials
{
    public static class CustomDSShaderDescription
    {
        /// <summary>
        /// As a domain shader, it runs after the tessellator to place each generated vertex.
        /// </summary>
        public static ShaderDescription DSTerrainTessellation = new ShaderDescription("DSTerrainTessellation",
            HelixToolkit.Wpf.SharpDX.ShaderStage.Domain,
            new ShaderReflector(), ShaderHelper.LoadShaderCode("SitePlanner.Viewport.Materials.Shader.dsTerrainTessellation.cso"));
    }
}
