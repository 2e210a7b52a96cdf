/*
 * Holds an update version and its display text, formatted from its first three components and
 * using a separate format string when it is the latest.
 */
using SIMULTAN;
using System;

namespace ComponentBuilder.ViewNEW.Options.Environment
{
    public class UpdateVersionVM
    {
        public string Text { get; }
        public Version Version { get; }

        public UpdateVersionVM(Version version, bool isLatest)
        {
            Version = version;
            if (isLatest)
            {
                Text = string.Format(Lang.CM_OPT_VERSION_FORMAT_LATEST, version.ToString(3));
            }
            else
            {
                Text = string.Format(Lang.CM_OPT_VERSION_FORMAT, version.ToString(3));
            }
        }
    }
}
