/*
 * Reads a master file of tag=path lines naming a project's component, multi-value, Excel tools and
 * geometry files, and exposes each as a resolved path. OpenMaster takes the given path, or asks
 * for one through a file dialog, and then parses the file line by line. A path that does not exist
 * as written is joined to the master file's folder. Unknown tags, blank lines and lines without a
 * value are skipped. Any read error is shown in a message box rather than thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace ComponentBuilder.ViewNEW.MainWindowContent.OldUI
{
    public class MasterSaveRecord
    {
        /// <summary>
        /// Tags at the start of a line; after trimming they must match exactly, including case.
        /// </summary>
        private const string COMPONENT_CODE = "COMP";
        private const string MULTIVALUE_CODE = "MUVA";
        private const string EXCELTOOLS_CODE = "EXCEL";
        private const string GEOMETRY_CODE = "GEOM";
        private const string DELIMITER = "=";
        public const string MASTER_FILE_EXTENSION = "master";
        public const string MASTER_FILE_DEFAULT_NAME = "LocalProject";

        /// <summary>
        /// Each path is null until a matching line is read; a later line with the same tag
        /// overwrites an earlier one.
        /// </summary>
        public string PathToComponentFile { get; private set; }
        public string PathToMultiValueFile { get; private set; }
        public string PathToExcelToolsFile { get; private set; }
        public string PathToGeometryFile { get; private set; }

        public MasterSaveRecord()
        {
            PathToMultiValueFile = null;
            PathToComponentFile = null;
            PathToGeometryFile = null;
        }
        /// <summary>
        /// Opens the master file from an external or local location
        /// </summary>
        /// <param name="_path_external">Name of an external location (Optional)</param>
        public void OpenMaster(string _path_external = "")
        {
            // When the argument does not name an existing file, the user is asked to pick one
            // instead.
            bool b1 = File.Exists(_path_external);
            string path = _path_external;

            if (!b1)
            {
                // Open file selection dialog.
                Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();

                dlg.Filter = "SIMULTAN master files|*." + MASTER_FILE_EXTENSION;

                // ShowDialog returns a nullable bool. Only an accepted dialog with an existing
                // file replaces path; otherwise path keeps the argument's value.
                if ((bool)dlg.ShowDialog() && File.Exists(dlg.FileName))
                {
                    path = dlg.FileName;
                }
            }

            // Ends here when neither the argument nor the dialog produced a path.
            if (string.IsNullOrEmpty(path))
                return;

            FileInfo masterFile = new FileInfo(path);

            try
            {
                // Pathname of the master description file's location.
                var masterFileDir = new Uri(Path.GetDirectoryName(path), UriKind.RelativeOrAbsolute);
                // Converted to file system path.
                var masterFileDirStr = masterFileDir.OriginalString.Replace('/', Path.DirectorySeparatorChar);

                // Open file for reading and import all relevant information.
                using (var reader = new StreamReader(path))
                {
                    // Peek returns -1 at end of stream, which ends the loop.
                    while (reader.Peek() >= 0)
                    {
                        string line = reader.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            // Empty pieces are dropped, so "COMP=comp.txt" gives two parts and
                            // "COMP=" gives one and is ignored. Only the first two parts are used,
                            // so anything after a second '=' is lost.
                            string[] splitLine = line.Split(new string[] { DELIMITER }, StringSplitOptions.RemoveEmptyEntries);
                            if (splitLine != null && splitLine.Length >= 2)
                            {
                                // Check whether all paths given are absolute. If not, construct absolute
                                //  system path from master file's location and relative path name.

                                string tag = splitLine[0].Trim();

                                if (tag == COMPONENT_CODE)
                                {
                                    // A value that exists as written, either absolute or relative
                                    // to the process's working directory, is kept. Otherwise it is
                                    // combined with the master folder: "data\comp.txt" in a master
                                    // file in C:\proj becomes C:\proj\data\comp.txt.
                                    if (File.Exists(splitLine[1].Trim()))
                                    {
                                        PathToComponentFile = splitLine[1].Trim();
                                    }
                                    else
                                    {
                                        PathToComponentFile = Path.Combine(masterFileDirStr, splitLine[1].Trim());
                                    }
                                }
                                else if (tag == MULTIVALUE_CODE)
                                {
                                    // Same resolution as for the component entry.
                                    if (File.Exists(splitLine[1].Trim()))
                                    {
                                        PathToMultiValueFile = splitLine[1].Trim();
                                    }
                                    else
                                    {
                                        PathToMultiValueFile = Path.Combine(masterFileDirStr, splitLine[1].Trim());
                                    }
                                }
                                else if (tag == EXCELTOOLS_CODE)
                                {
                                    // Same resolution as for the component entry.
                                    if (File.Exists(splitLine[1].Trim()))
                                    {
                                        PathToExcelToolsFile = splitLine[1].Trim();
                                    }
                                    else
                                    {
                                        PathToExcelToolsFile = Path.Combine(masterFileDirStr, splitLine[1].Trim());
                                    }
                                }
                                else if (tag == GEOMETRY_CODE)
                                {
                                    // Same resolution as for the component entry.
                                    if (File.Exists(splitLine[1].Trim()))
                                    {
                                        PathToGeometryFile = splitLine[1].Trim();
                                    }
                                    else
                                    {
                                        PathToGeometryFile = Path.Combine(masterFileDirStr, splitLine[1].Trim());
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Paths read before the failure remain set.
                MessageBox.Show(ex.Message, "Master File Opening Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
