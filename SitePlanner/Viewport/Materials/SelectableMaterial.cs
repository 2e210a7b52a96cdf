/*
 * Extends the HelixToolkit effects manager with three named render techniques and supplies three
 * mesh model types that each select one of them for drawing. CustomShaderNames holds the technique
 * names that both sides use. The manager registers techniques under those names in its
 * constructor, and each model's scene node looks its technique up by the same name through the
 * render host's effects manager. Two techniques pair the default mesh vertex shader with a custom
 * pixel shader. The terrain technique runs custom vertex, hull and domain shaders over triangle
 * patches before Blinn-Phong shading, and all three alpha blend with a less-or-equal depth test.
 */
using HelixToolkit.Wpf.SharpDX;
using HelixToolkit.Wpf.SharpDX.Model.Scene;
using HelixToolkit.Wpf.SharpDX.Shaders;
using SharpDX.Direct3D11;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace SitePlanner.Viewport.Materials
{
    /// <summary>
    /// Used by the <see cref="CustomEffectsManager"/> to create/get the correct shader name
    /// </summary>
    public static class CustomTerrainShaderDescription
    {
        /// <summary>
        /// Each field pairs a shader name and pipeline stage with compiled shader code loaded by
        /// resource path; being static, the code is loaded once, when the class is first used.
        /// </summary>
        public static ShaderDescription VSTerrainTessellation = new ShaderDescription("VSTerrainTessellation", ShaderStage.Vertex, new ShaderReflector(), ShaderHelper.LoadShaderCode("SitePlanner.Viewport.Materials.Shader.vsTerrainTessellation.cso"));
        public static ShaderDescription HSTerrainTessellation = new ShaderDescription("HSTerrainTessellation", ShaderStage.Hull, new ShaderReflector(), ShaderHelper.LoadShaderCode("SitePlanner.Viewport.Materials.Shader.hsTerrainTessellation.cso"));
        public static ShaderDescription DSTerrainTessellation = new ShaderDescription("DSTerrainTessellation", ShaderStage.Domain, new ShaderReflector(), ShaderHelper.LoadShaderCode("SitePlanner.Viewport.Materials.Shader.dsTerrainTessellation.cso"));
    }

    /// <summary>
    /// These strings are the only link between a model's scene node and the technique registered in
    /// CustomEffectsManager, so both sides must use the same constant.
    /// </summary>
    public static class CustomShaderNames
    {
        /// <summary>
        /// The technique name for <see cref="SelectableMapMaterialVariable"/>
        /// </summary>
        public static readonly string SelectableMap = "SelectableMap";

        public static readonly string SelectableBuilding = "SelectableBuilding";

        public static readonly string TerrainTessellation = "TerrainTessellation";
    }

    /// <summary>
    /// Custom <see cref="DefaultEffectsManager"/> to include the custom shader techniques 
    /// </summary>
    public class CustomEffectsManager : DefaultEffectsManager
    {
        /// <summary>
        /// Registering in the constructor means the techniques exist on the manager before any
        /// scene node can ask it for them.
        /// </summary>
        public CustomEffectsManager()
        {
            this.LoadCustomTechniqueDescriptions();
        }

        /// <summary>
        /// Creates the new <see cref="T:TechniqueDescription"/> and adds it to the EffectsManager <see cref="DefaultEffectsManager.LoadDefaultTechniqueDescriptions"/>
        /// </summary>
        private void LoadCustomTechniqueDescriptions()
        {
            // The map and building techniques differ only in their pixel shader; both reuse the
            // default mesh vertex shader and input layout, so their meshes need the standard mesh
            // vertex format.
            var selectableMap = new TechniqueDescription(CustomShaderNames.SelectableMap)
            {
                InputLayoutDescription = new InputLayoutDescription(DefaultVSShaderByteCodes.VSMeshDefault, DefaultInputLayout.VSInput, null),
                PassDescriptions = new[]
                {
                    new ShaderPassDescription("Default")
                    {
                        ShaderList = new []
                        {
                            DefaultVSShaderDescriptions.VSMeshDefault,
                            CustomPSShaderDescription.PSSelectableMap,
                        },
                        BlendStateDescription = DefaultBlendStateDescriptions.BSAlphaBlend,
                        DepthStencilStateDescription = DefaultDepthStencilDescriptions.DSSDepthLessEqual
                    }
                },
            };

            var selectableBuilding = new TechniqueDescription(CustomShaderNames.SelectableBuilding)
            {
                InputLayoutDescription = new InputLayoutDescription(DefaultVSShaderByteCodes.VSMeshDefault, DefaultInputLayout.VSInput, null),
                PassDescriptions = new[]
                {
                    new ShaderPassDescription("Default")
                    {
                        ShaderList = new []
                        {
                            DefaultVSShaderDescriptions.VSMeshDefault,
                            CustomPSShaderDescription.PSSelectableBuilding,
                        },
                        BlendStateDescription = DefaultBlendStateDescriptions.BSAlphaBlend,
                        DepthStencilStateDescription = DefaultDepthStencilDescriptions.DSSDepthLessEqual
                    }
                },
            };

            // Keeps the default mesh input layout, so terrain meshes share the other models'
            // vertex format while the pass swaps in the custom tessellation stages.
            var terrainTessellation = new TechniqueDescription(CustomShaderNames.TerrainTessellation)
            {
                InputLayoutDescription = new InputLayoutDescription(DefaultVSShaderByteCodes.VSMeshDefault, DefaultInputLayout.VSInput, null),
                PassDescriptions = new[]
                {
                    new ShaderPassDescription("MeshTriTessellation")
                    {
                        // Hull and domain stages in Direct3D 11 need patch input, which is why
                        // this pass sets a patch-list topology of three control points, feeding
                        // each mesh triangle as one patch.
                        ShaderList = new []
                        {
                            CustomTerrainShaderDescription.VSTerrainTessellation,
                            CustomTerrainShaderDescription.HSTerrainTessellation,
                            CustomTerrainShaderDescription.DSTerrainTessellation,
                            DefaultPSShaderDescriptions.PSMeshBlinnPhong,
                        },
                        BlendStateDescription = DefaultBlendStateDescriptions.BSAlphaBlend,
                        DepthStencilStateDescription = DefaultDepthStencilDescriptions.DSSDepthLessEqual,
                        Topology = SharpDX.Direct3D.PrimitiveTopology.PatchListWith3ControlPoints,
                    }
                },
            };

            // Each technique is added under its description name, which must match the string the
            // model classes look up.
            this.AddTechnique(selectableMap);
            this.AddTechnique(selectableBuilding);
            this.AddTechnique(terrainTessellation);


        }
    }

    #region Models

    /// <summary>
    /// Model used for Buildings
    /// </summary>
    public class CustomBuildingMeshModel3D : MeshGeometryModel3D
    {
        /// <summary>
        /// The base call builds the full mesh node first; only its technique callback is replaced
        /// afterwards.
        /// </summary>
        protected override SceneNode OnCreateSceneNode()
        {
            var node = base.OnCreateSceneNode();

            // Overrides the node's default technique choice by looking the name up on the host's
            // effects manager, so the host needs a CustomEffectsManager for this name to be
            // registered.
            node.OnSetRenderTechnique = (IRenderHost host) =>
            {
                return host.EffectsManager[CustomShaderNames.SelectableBuilding];
            };

            return node;
        }
    }

    /// <summary>
    /// Model used for Sites
    /// </summary>
    public class CustomTileModel3D : MeshGeometryModel3D
    {
        public IList<Point3D> SpatialBounds { get; set; }

        protected override SceneNode OnCreateSceneNode()
        {
            var node = base.OnCreateSceneNode();

            node.OnSetRenderTechnique = (IRenderHost host) =>
            {
                // Tile meshes render through the tessellation technique, so their triangles pass
                // through the hull and domain stages as patches.
                return host.EffectsManager[CustomShaderNames.TerrainTessellation];
            };

            return node;
        }
    }

    /// <summary>
    /// Model used for orientation map
    /// </summary>
    public class CustomMapMeshModel3D : MeshGeometryModel3D
    {
        protected override SceneNode OnCreateSceneNode()
        {
            var node = base.OnCreateSceneNode();

            node.OnSetRenderTechnique = (IRenderHost host) =>
            {
                // The orientation map uses the SelectableMap technique, whose alpha blending mixes
                // partially transparent map pixels with what is already drawn behind them.
                return host.EffectsManager[CustomShaderNames.SelectableMap];
            };

            return node;
        }
    }

    #endregion
}
