/*
 * View model for picking a local folder and server URI for a distributed project. Each assignment
 * to DirectoryPath, whether typed or chosen through the browse command, re-classifies the folder.
 * An existing repository gives Mode Existing and takes its URI read-only. A missing or empty
 * folder gives Mode New with the URI editable. A non-empty folder that is not a repository stays
 * Invalid with an error. The dialog calls Validate on confirmation, and it checks only that Uri
 * parses.
 */
using SIMULTAN;
using SIMULTAN.Project.ProjectLoaders;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.MainWindowContent.DistributedProjects
{
    public class ConnectToServerDialogVM : ServiceProviderVM
    {
        #region Properties

        private string directoryPath;

        /// <summary>
        /// The path to the specified directory
        /// </summary>
        public string DirectoryPath
        {
            get { return directoryPath; }
            set
            {
                directoryPath = value;
                NotifyPropertyChanged(nameof(DirectoryPath));
                // Classification runs on every assignment, so Mode, EnableUri, Uri and ErrorText
                // follow the path immediately.
                ValidateFolder();
            }
        }

        private bool enableUri;

        public bool EnableUri
        {
            get { return enableUri; }
            // Only ValidateFolder changes this; it tells the view whether the URI may be edited.
            private set
            {
                enableUri = value;
                NotifyPropertyChanged(nameof(EnableUri));
            }
        }

        private ConnectToServerMode mode;
        public ConnectToServerMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                NotifyPropertyChanged(nameof(Mode));
            }
        }

        private string uri;

        public string Uri
        {
            get { return uri; }
            set
            {
                uri = value;
                NotifyPropertyChanged(nameof(Uri));
            }
        }

        private string errorString;

        public string ErrorText
        {
            get { return errorString; }
            set
            {
                errorString = value;
                NotifyPropertyChanged(nameof(ErrorText));
            }
        }

        #endregion

        #region Commands

        public ICommand BrowseDirectoryCommand { get; private set; }

        #endregion

        /// <summary>
        /// Creates a new <see cref="ConnectToServerDialogVM"/>
        /// </summary>
        /// <param name="serviceProvider">Service provider for UI services</param>
        public ConnectToServerDialogVM(IServicesProvider serviceProvider) : base(serviceProvider)
        {
            this.BrowseDirectoryCommand = new LCommand(x => OnBrowseDirectoryCommand());
        }
        private void OnBrowseDirectoryCommand()
        {
            // When the folder service is not registered, the null-conditional yields null; any
            // null result leaves DirectoryPath unchanged.
            var dirOut = this.ServiceProvider.GetService<ISelectFolderService>()
                ?.SelectFolder(Lang.CM_CONNECT_SELECT_FOLDER);
            if (dirOut != null)
                this.DirectoryPath = dirOut.FullName;
        }

        public bool Validate()
        {
            // Cleared first, so a message from an earlier failed attempt does not remain after a
            // success.
            ErrorText = null;

            try
            {
                Uri u = new Uri(Uri);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                ErrorText = Lang.CM_DISTRIBUTED_WRONG_URI;
                return false;
            }

            return true;
        }

        private void ValidateFolder()
        {
            // Starts from Invalid with no error; the branches below raise Mode only when the
            // folder is usable.
            ErrorText = "";
            Mode = ConnectToServerMode.Invalid;

            try
            {
                DirectoryInfo newFolder = new DirectoryInfo(DirectoryPath);

                if (newFolder.Exists)
                {
                    string uri = null;
                    // An existing repository already knows its server, so the URI is taken from it
                    // and locked.
                    if (DistributedProjectIO.IsValidRepository(newFolder, out uri))
                    {
                        EnableUri = false;
                        Mode = ConnectToServerMode.Existing;
                        Uri = uri;
                    }
                    else if (Directory
                            .EnumerateFileSystemEntries(newFolder.FullName)
                            .Any() == true)
                    {
                        // The folder has content but is not a repository, so Mode stays Invalid
                        // and the URI stays locked.
                        EnableUri = false;
                        ErrorText = Lang.CM_DISTRIBUTED_FOLDER_NOT_VALID_OR_EMPTY;
                    }
                    else
                    {
                        EnableUri = true;
                        Mode = ConnectToServerMode.New;
                    }
                }
                else
                {
                    // A folder that does not exist yet is treated like an empty one: a new project
                    // with a URI the user must enter.
                    EnableUri = true;
                    Mode = ConnectToServerMode.New;
                }
            }
            catch (Exception e)
            {
                // A malformed path, or a folder whose entries cannot be listed, leaves Mode
                // Invalid with a directory error; EnableUri keeps its previous value.
                Console.WriteLine(e.Message);
                ErrorText = Lang.CM_DISTRIBUTED_WRONG_DIRECTORY;
            }
        }
    }

}
