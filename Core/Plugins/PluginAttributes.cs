using System;

namespace SIMULTAN.Plugins
{
    /// <summary>
    /// Additional information about a plugin class
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PluginInfoAttribute : Attribute
    {
        /// <summary>
        /// The name of the plugin on the update server. Plugins without it are not updated.
        /// </summary>
        public string UpdateName { get; set; }

        /// <summary>
        /// Resource key of the plugin's icon
        /// </summary>
        public string ImageKey { get; set; }
    }

    /// <summary>
    /// A link shown with a plugin, e.g. to its home page. A class can have several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public sealed class PluginLinkAttribute : Attribute
    {
        /// <summary>
        /// The text of the link
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The address
        /// </summary>
        public string Url { get; }

        /// <summary>
        /// Creates a new link
        /// </summary>
        /// <param name="name">The text of the link</param>
        /// <param name="url">The address</param>
        public PluginLinkAttribute(string name, string url)
        {
            this.Name = name;
            this.Url = url;
        }
    }
}
