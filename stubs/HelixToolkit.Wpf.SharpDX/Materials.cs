// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: materials, kept as given (nothing is shaded).
using SharpDX;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>How a model's surface looks.</summary>
    public abstract class Material
    {
    }

    /// <summary>Blinn-Phong shading.</summary>
    public class PhongMaterial : Material
    {
        public Color4 DiffuseColor { get; set; } = new Color4(1, 1, 1, 1);
        public Color4 SpecularColor { get; set; } = new Color4(0, 0, 0, 1);
    }

    /// <summary>Unlit colour (or texture) only.</summary>
    public class DiffuseMaterial : Material
    {
    }

    /// <summary>Look of lines.</summary>
    public class LineMaterial : Material
    {
        public System.Windows.Media.Color Color { get; set; } = System.Windows.Media.Colors.Black;
        public double Thickness { get; set; } = 1;
        public double Smoothness { get; set; }
        /// <summary>Fade lines out between FadingNearDistance and FadingFarDistance from the camera.</summary>
        public bool EnableDistanceFading { get; set; }
        public double FadingNearDistance { get; set; }
        public double FadingFarDistance { get; set; } = 100;
    }
}
