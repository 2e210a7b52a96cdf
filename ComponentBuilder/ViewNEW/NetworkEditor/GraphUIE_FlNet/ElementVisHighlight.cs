using System;

namespace ComponentBuilder.ViewNEW.NetworkEditor.GraphUIE_FlNet
{
    /// <summary>
    /// Flags for defining the properties (size of network element, manipulated, picked, highlighted)
    /// </summary>
    [Flags]
    public enum ElementVisHighlight
    {
        /// <summary>
        /// Flags can be combined, for example Picked | Highlighted = 12.
        /// </summary>
        Empty = 0,
        Full = 1,
        Manipulated = 2,
        Picked = 4,
        Highlighted = 8
    }
}
