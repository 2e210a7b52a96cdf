using SIMULTAN.Util.Localize;
using System.Windows.Markup;

namespace GeometryViewer.View.UserCommunication
{
    /// <summary>
    /// Markup extension for localized strings in the views of the GeometryViewer, e.g.
    /// <c>{loc:Lang Key=GEO_MSG_HOVERTIP}</c>
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class LangExtension : LocExtension
    {
        /// <summary>
        /// Creates an extension without key
        /// </summary>
        public LangExtension() : base() { }

        /// <summary>
        /// Creates an extension for a resource
        /// </summary>
        /// <param name="key">Name of the resource</param>
        public LangExtension(string key) : base(key) { }
    }
}
