using ParameterStructure.Assets;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Filters;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;

namespace ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM
{
    /// <summary>
    /// This class represents a ResourceEntry for PDF files
    /// </summary>
    public class PDFResourceVM : BaseResourceVM
    {
        /// <summary>
        /// Creates a new instance of <see cref="PDFResourceVM"/>
        /// </summary>
        /// <param name="resource">The <see cref="ResourceEntry"/> this ProjectTreeVM represents</param>
        /// <param name="projectexplorerVM">The ProjectExplorerVM</param>
        /// <param name="project">The project this entry belongs to</param>
        /// <param name="serviceProvider">Thie service provider of the application</param>
        public PDFResourceVM(ResourceEntry resource, ProjectExplorerVM projectexplorerVM, SIMULTAN.Project.Project.HierarchicalProject project, IServicesProvider serviceProvider)
            : base(resource, projectexplorerVM, project, serviceProvider, true)
        {
        }


        #region Commands

        /// <summary>
        /// Executes the open command
        /// </summary>
        protected override void OnOpenCommand()
        {
            // The guard is repeated here because the command can be invoked directly, not only
            // through the bound CanExecute check.
            if (OnOpenCommand_CanExecute())
            {
                // PDF entries always open at page 1; other callers can pass a different page to
                // the static Open.
                Open(Resource, 1, this.ServiceProvider);
                IsSelected = true;
            }
        }

        /// <summary>
        /// Determines whether the Open Command can be executed
        /// </summary>
        /// <returns></returns>
        protected override bool OnOpenCommand_CanExecute()
        {
            // Opening is only offered when the file backing the resource is present on disk.
            return Resource.Exists;
        }

        #endregion

        /// <summary>
        /// Opens a PDF file in Acrobat Reader
        /// </summary>
        /// <param name="resource">The resource entry containing the path to the PDF file</param>
        /// <param name="page">The page number the document should open at</param>
        /// <param name="serviceProvider">An instance of <see cref="IServicesProvider"/></param>
        public static void Open(ResourceEntry resource, int page, IServicesProvider serviceProvider)
        {
            // Any failure below, including a missing registry subkey, is caught and written to the
            // console, so the user sees no error and nothing opens.
            try
            {
                // Try opening PDF file

                // Find default acrobat exe path
                string acrobatExePath = string.Empty;

                // Each OpenSubKey in this chain can return null, and only the last step is
                // null-conditional, so a missing intermediate key throws and lands in the catch
                // below.
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("Windows").OpenSubKey("CurrentVersion").OpenSubKey("App Paths").OpenSubKey("AcroRd32.exe");
                // The empty name reads the default value of the App Paths key, which holds the
                // full path of the reader executable.
                object value = regKey?.GetValue("");
                if (value == null)
                {
                    // We haven't found the exe. Try another way.
                    Microsoft.Win32.RegistryKey regKey2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software").OpenSubKey("Classes").OpenSubKey("acrobat").OpenSubKey("shell").OpenSubKey("open").OpenSubKey("command");
                    // This command value normally carries a quoted executable path followed by
                    // arguments.
                    object value2 = regKey2?.GetValue("");
                    if (value2 != null)
                    {
                        acrobatExePath = value2.ToString();
                    }

                    // Splitting on quotes keeps the executable as the first part, e.g.
                    // "C:\x\AcroRd32.exe" "%1" gives C:\x\AcroRd32.exe first. If no value was
                    // found the path is empty, the array is empty, and indexing it throws into the
                    // catch.
                    string[] fileNameParts = acrobatExePath.Split(new string[] { "\"" }, StringSplitOptions.RemoveEmptyEntries);
                    // The path is quoted again so that spaces in the install folder survive as a
                    // single argument.
                    acrobatExePath = "\"" + fileNameParts[0] + "\"";
                }
                else
                {
                    acrobatExePath = value.ToString();
                }

                //Check path
                if (!string.IsNullOrEmpty(acrobatExePath))
                {
                    // The /A switch passes open parameters to the reader; the page number and file
                    // path are each quoted, e.g. /A "page=1" "C:\p\doc.pdf".
                    string start_options = $"/A \"page={page.ToString()}\" \"{resource.CurrentFullPath}\"";

                    // The process is started through the service rather than directly, so the
                    // launch mechanism can be swapped.
                    serviceProvider.GetService<SIMULTAN.UI.Services.IStartExternalProcessService>().Start(acrobatExePath, start_options);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.StackTrace);
            }
        }
    }
}
