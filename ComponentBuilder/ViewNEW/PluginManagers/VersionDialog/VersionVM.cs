/*
 * Wraps a version for the list, displaying only its first three components.
 */
using System;

namespace ComponentBuilder.ViewNEW.PluginManagers.VersionDialog
{
    public class VersionVM
    {
        public Version Version { get; }

        public string VersionString => Version.ToString(3);

        public VersionVM(Version version)
        {
            Version = version;
        }
    }
}
