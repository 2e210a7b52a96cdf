/*
 * Builds two pixel-shader descriptions once, from compiled shader code that ShaderHelper reads out
 * of this assembly's embedded resources.
 */
using HelixToolkit.Wpf.SharpDX.Shaders;
using HelixToolkit.Wpf.SharpDX;

namespace SitePlanner.Viewport.Materials
{
    public static class CustomPSShaderDescription
    {
        /// <summary>
        /// If a resource is missing, LoadShaderCode throws during static initialization, which
        /// surfaces as a TypeInitializationException.
        /// </summary>
        public static ShaderDescription PSSelectableMap = new ShaderDescription("PSSelectableMap", ShaderStage.Pixel, new ShaderReflector(), ShaderHelper.LoadShaderCode("SitePlanner.Viewport.Materials.Shader.psSelectableMap.cso"));
        public static ShaderDescription PSSelectableBuilding = new ShaderDescription("PSSelectableBuilding", ShaderStage.Pixel, new ShaderReflector(), ShaderHelper.LoadShaderCode("SitePlanner.Viewport.Materials.Shader.psSelectableBuilding.cso"));
    }
}
