namespace SIMULTAN.Plugins
{
    /// <summary>
    /// What the host program hands to its plugins in <see cref="ISimPlugin.Initialize(IPluginData)"/>.
    /// The implementation belongs to the host program (e.g. it gives access to the program's services), since the core
    /// does not know the host's types.
    /// </summary>
    public interface IPluginData
    {
    }
}
