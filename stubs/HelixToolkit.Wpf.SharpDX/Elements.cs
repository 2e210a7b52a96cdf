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
        public static readonly DependencyProperty TransformProperty = DependencyProperty.Register(nameof(Transform), typeof(Transform3D),
            typeof(Element3D), new PropertyMetadata(Transform3D.Identity));

        private SceneNode sceneNode;

        /// <summary>Places the element in the world.</summary>
        public Transform3D Transform { get { return (Transform3D)GetValue(TransformProperty); } set { SetValue(TransformProperty, value); } }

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
        public static readonly DependencyProperty GeometryProperty = DependencyProperty.Register(nameof(Geometry), typeof(Geometry3D),
            typeof(GeometryModel3D), new PropertyMetadata(null));
        public static readonly DependencyProperty IsTransparentProperty = DependencyProperty.Register(nameof(IsTransparent), typeof(bool),
            typeof(GeometryModel3D), new PropertyMetadata(false));
        public static readonly DependencyProperty DepthBiasProperty = DependencyProperty.Register(nameof(DepthBias), typeof(int),
            typeof(GeometryModel3D), new PropertyMetadata(0));

        public Geometry3D Geometry { get { return (Geometry3D)GetValue(GeometryProperty); } set { SetValue(GeometryProperty, value); } }
        /// <summary>Draw after the opaque models (blended).</summary>
        public bool IsTransparent { get { return (bool)GetValue(IsTransparentProperty); } set { SetValue(IsTransparentProperty, value); } }
        /// <summary>Depth offset that keeps the model in front of coplanar ones.</summary>
        public int DepthBias { get { return (int)GetValue(DepthBiasProperty); } set { SetValue(DepthBiasProperty, value); } }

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
        public static readonly DependencyProperty MaterialProperty = DependencyProperty.Register(nameof(Material), typeof(Material),
            typeof(MaterialGeometryModel3D), new PropertyMetadata(null));

        public Material Material { get { return (Material)GetValue(MaterialProperty); } set { SetValue(MaterialProperty, value); } }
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
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Media.Color),
            typeof(LineGeometryModel3D), new PropertyMetadata(Media.Colors.Black));
        public static readonly DependencyProperty ThicknessProperty = DependencyProperty.Register(nameof(Thickness), typeof(double),
            typeof(LineGeometryModel3D), new PropertyMetadata(1.0));

        public Media.Color Color { get { return (Media.Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        /// <summary>Line width in pixels.</summary>
        public double Thickness { get { return (double)GetValue(ThicknessProperty); } set { SetValue(ThicknessProperty, value); } }

        protected override float HitThickness { get { return (float)Thickness; } }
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
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(nameof(Color), typeof(Media.Color),
            typeof(PointGeometryModel3D), new PropertyMetadata(Media.Colors.Black));
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register(nameof(Size), typeof(Size),
            typeof(PointGeometryModel3D), new PropertyMetadata(new Size(1, 1)));

        public Media.Color Color { get { return (Media.Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public Size Size { get { return (Size)GetValue(SizeProperty); } set { SetValue(SizeProperty, value); } }

        protected override float HitThickness { get { return (float)System.Math.Max(Size.Width, Size.Height) / 2; } }
    }
}
