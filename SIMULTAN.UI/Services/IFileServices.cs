using System.IO;

namespace SIMULTAN.UI.Services
{
    /// <summary>
    /// Lets the user pick an existing file
    /// </summary>
    public interface IOpenFileService
    {
        /// <summary>
        /// Asks the user for a file to open
        /// </summary>
        /// <param name="title">Title of the dialog</param>
        /// <param name="filter">File filter in the format of the file dialogs ("Name|*.ext|...")</param>
        /// <returns>The selected file, or null when the user has cancelled</returns>
        FileInfo OpenFile(string title, string filter);
    }

    /// <summary>
    /// Lets the user pick a file to write to
    /// </summary>
    public interface ISaveFileService
    {
        /// <summary>
        /// Asks the user for a file to save to
        /// </summary>
        /// <param name="title">Title of the dialog</param>
        /// <param name="filter">File filter in the format of the file dialogs ("Name|*.ext|...")</param>
        /// <param name="defaultFileName">The file name that is proposed, or null</param>
        /// <returns>The selected file, or null when the user has cancelled</returns>
        FileInfo SaveFile(string title, string filter, string defaultFileName = null);
    }

    /// <summary>
    /// Lets the user pick a folder
    /// </summary>
    public interface ISelectFolderService
    {
        /// <summary>
        /// Asks the user for a folder
        /// </summary>
        /// <param name="title">Description shown in the dialog</param>
        /// <param name="initialDirectory">The folder selected when the dialog opens, or null</param>
        /// <returns>The selected folder, or null when the user has cancelled</returns>
        DirectoryInfo SelectFolder(string title, DirectoryInfo initialDirectory = null);
    }

    /// <summary>
    /// Starts external programs
    /// </summary>
    public interface IStartExternalProcessService
    {
        /// <summary>
        /// Starts a program
        /// </summary>
        /// <param name="fileName">The program to start</param>
        /// <param name="arguments">The command line arguments</param>
        void Start(string fileName, string arguments);

        /// <summary>
        /// Opens a file or folder
        /// </summary>
        /// <param name="path">The file to open</param>
        /// <param name="useShellExecute">When true, the file is opened with the program that the operating system
        /// associates with it; otherwise the file itself is started as a program</param>
        void Open(string path, bool useShellExecute);
    }
}
