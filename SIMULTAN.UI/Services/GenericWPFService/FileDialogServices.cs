using Microsoft.Win32;
using System.Diagnostics;
using System.IO;

namespace SIMULTAN.UI.Services.GenericWPFService
{
    /// <summary>
    /// Asks for a file with the open file dialog of the operating system
    /// </summary>
    public class OpenFileService : IOpenFileService
    {
        /// <inheritdoc />
        public FileInfo OpenFile(string title, string filter)
        {
            var dialog = new OpenFileDialog()
            {
                Title = title,
                Filter = filter,
                CheckFileExists = true,
                Multiselect = false,
            };

            if (dialog.ShowDialog() == true)
                return new FileInfo(dialog.FileName);
            return null;
        }
    }

    /// <summary>
    /// Asks for a file with the save file dialog of the operating system
    /// </summary>
    public class SaveFileService : ISaveFileService
    {
        /// <inheritdoc />
        public FileInfo SaveFile(string title, string filter, string defaultFileName = null)
        {
            var dialog = new SaveFileDialog()
            {
                Title = title,
                Filter = filter,
                OverwritePrompt = true,
            };
            if (defaultFileName != null)
                dialog.FileName = defaultFileName;

            if (dialog.ShowDialog() == true)
                return new FileInfo(dialog.FileName);
            return null;
        }
    }

    /// <summary>
    /// Asks for a folder with the folder dialog of the operating system
    /// </summary>
    public class SelectFolderService : ISelectFolderService
    {
        /// <inheritdoc />
        public DirectoryInfo SelectFolder(string title, DirectoryInfo initialDirectory = null)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = title;
                dialog.ShowNewFolderButton = true;
                if (initialDirectory != null)
                    dialog.SelectedPath = initialDirectory.FullName;

                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    return new DirectoryInfo(dialog.SelectedPath);
                return null;
            }
        }
    }

    /// <summary>
    /// Starts programs with <see cref="Process"/>
    /// </summary>
    public class StartExternalProcessService : IStartExternalProcessService
    {
        /// <inheritdoc />
        public void Start(string fileName, string arguments)
        {
            Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
        }

        /// <inheritdoc />
        public void Open(string path, bool useShellExecute)
        {
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = useShellExecute });
        }
    }
}
