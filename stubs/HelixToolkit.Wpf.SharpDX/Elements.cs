// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: the WPF elements of a 3D scene. They keep geometry,
// transform and material as given and answer hit tests on their geometry; nothing is drawn.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf.SharpDX.Model.Scene;
using SharpDX;
using Media = System.Windows.Media;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>
    /// An element of a Viewport3DX scene.
    /// </summary>
    public abstract class Element3D : FrameworkContentElement
    {
        private SceneNode sceneNode;

        /// <summary>Places the element in the world.</summary>
        public Transform3D Transform { get; set; } = Transform3D.Identity;

        /// <summary>Model to world matrix (from Transform).</summary>
        public Matrix TotalModelMatrix
        {
            get { return Transform != null ? Transform.Value.ToMatrix() : Matrix.Identity; }
        }

        /// <summary>The scene node of the element, created on first use.</summary>
        public SceneNode SceneNode
        {
            get
            {
                if (sceneNode == null)
                {
                    sceneNode = OnCreateSceneNode();
                    sceneNode.WrapperSource = this;
                }
                return sceneNode;
            }
        }

        protected virtual SceneNode OnCreateSceneNode()
        {
            return new SceneNode();
        }

        /// <summary>
        /// Tests the world-space ray against the element and adds the nearest hit; false when not hit.
        /// </summary>
        public virtual bool HitTest(RenderContext context, Ray ray, ref List<HitTestResult> hits)
        {
            return false;
        }
    }

    /// <summary>
    /// An element that shows a geometry.
    /// </summary>
    public abstract class GeometryModel3D : Element3D
    {
        public Geometry3D Geometry { get; set; }
        /// <summary>Draw after the opaque models (blended).</summary>
        public bool IsTransparent { get; set; }
        /// <summary>Depth offset that keeps the model in front of coplanar ones.</summary>
        public int DepthBias { get; set; }

        /// <summary>Pick distance in screen pixels for lines and points.</summary>
        protected virtual float HitThickness { get { return 0; } }

        public override bool HitTest(RenderContext context, Ray ray, ref List<HitTestResult> hits)
        {
            if (Geometry == null)
                return false;
            return Geometry.HitTest(context, TotalModelMatrix, ref ray, ref hits, this, HitThickness);
        }
    }

    /// <summary>
    /// A geometry model with a material.
    /// </summary>
    public abstract class MaterialGeometryModel3D : GeometryModel3D
    {
        public Material Material { get; set; }
    }

    /// <summary>
    /// Shows a MeshGeometry3D.
    /// </summary>
    public class MeshGeometryModel3D : MaterialGeometryModel3D
    {
        protected override SceneNode OnCreateSceneNode()
        {
            return new MeshNode();
        }
    }

    /// <summary>
    /// Shows a LineGeometry3D in one colour.
    /// </summary>
    public class LineGeometryModel3D : GeometryModel3D
    {
        public Media.Color Color { get; set; } = Media.Colors.Black;

        protected override float HitThickness { get { return 1; } }
    }

    /// <summary>
    /// Shows a LineGeometry3D with a LineMaterial.
    /// </summary>
    public class LineMaterialGeometryModel3D : MaterialGeometryModel3D
    {
        protected override float HitThickness
        {
            get { return Material is LineMaterial line ? (float)line.Thickness : 1f; }
        }
    }

    /// <summary>
    /// Shows a PointGeometry3D as squares of Size pixels.
    /// </summary>
    public class PointGeometryModel3D : GeometryModel3D
    {
        public Media.Color Color { get; set; } = Media.Colors.Black;
        public Size Size { get; set; } = new Size(1, 1);

        protected override float HitThickness { get { return (float)System.Math.Max(Size.Width, Size.Height) / 2; } }
    }
}
