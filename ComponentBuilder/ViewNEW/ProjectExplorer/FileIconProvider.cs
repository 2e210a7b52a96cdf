using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM;
using SIMULTAN.UI.Utils;
using System.Windows.Media;
using System.Windows.Threading;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    /// <summary>
    /// Provides methods for receiving an icon for a file
    /// </summary>
    public static class FileIconProvider
    {
        /// <summary>
        /// Creates an icon for the file at the specified path
        /// </summary>
        public static ImageSource GetFileIcon(string path, string extension, IconSize size)
        {
            // The extension argument is ignored. The icon is looked up from the path alone.
            return IconUtils.GetIcon(path, size);
        }
    }
}
