/*
 * Base for recent-project entries. Subclasses supply the access time, shown here in the culture's
 * short date-time format.
 */
using SIMULTAN.UI;
using System;

namespace ComponentBuilder.ViewNEW.MainWindowContent.RecentProjects
{
    public abstract class BaseRecentProjectVM : ViewModelBase
    {
        public abstract DateTime LastAccess { get; }

        public string LastAccessString => LastAccess.ToString("g");
    }
}
