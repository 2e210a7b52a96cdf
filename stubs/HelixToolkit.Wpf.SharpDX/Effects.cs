// Stand-in for the outside library HelixToolkit.Wpf.SharpDX: the registry of render techniques. Techniques are
// kept as described; no shader is compiled or run.
using System;
using System.Collections.Generic;
using HelixToolkit.Wpf.SharpDX.Shaders;

namespace HelixToolkit.Wpf.SharpDX
{
    /// <summary>Pipeline stage of a shader.</summary>
    public enum ShaderStage
    {
        Vertex,
        Hull,
        Domain,
        Pixel,
    }

    /// <summary>
    /// A named way to draw a model (its shader passes).
    /// </summary>
    public interface IRenderTechnique
    {
    }

    /// <summary>
    /// Holds the render techniques of a viewport by name.
    /// </summary>
    public interface IEffectsManager
    {
        /// <summary>The technique registered under the name; throws when there is none.</summary>
        IRenderTechnique this[string name] { get; }
    }

    /// <summary>
    /// Effects manager to which techniques are added by their descriptions.
    /// </summary>
    public class DefaultEffectsManager : IEffectsManager
    {
        private readonly Dictionary<string, IRenderTechnique> techniques = new Dictionary<string, IRenderTechnique>();

        public IRenderTechnique this[string name]
        {
            get
            {
                if (!techniques.TryGetValue(name, out var technique))
                    throw new KeyNotFoundException(string.Format("No render technique named '{0}'", name));
                return technique;
            }
        }

        /// <summary>
        /// Registers the technique under its name; a technique of the same name is replaced.
        /// </summary>
        public void AddTechnique(TechniqueDescription description)
        {
            if (description == null)
                throw new ArgumentNullException(nameof(description));
            techniques[description.Name] = new Technique();
        }

        private class Technique : IRenderTechnique
        {
        }
    }
}
