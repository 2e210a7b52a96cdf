namespace SIMULTAN.Plugins
{
    /// <summary>
    /// Implemented by the plugin classes of a plugin assembly. The <see cref="PluginManager"/> creates one instance of
    /// each public, non-abstract implementation (it needs a public parameterless constructor) and initialises it.
    /// Optional information about the plugin is given by <see cref="PluginInfoAttribute"/> and <see cref="PluginLinkAttribute"/>
    /// on the class and by the usual assembly attributes (title, description, company, version).
    /// </summary>
    public interface ISimPlugin
    {
        /// <summary>
        /// Called once after the plugin has been created
        /// </summary>
        /// <param name="pluginData">What the host program gives to its plugins</param>
        void Initialize(IPluginData pluginData);
    }
}
