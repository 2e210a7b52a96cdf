/*
 * Saves AppSettings to an XML file named componentmanager.user in the settings directory and reads
 * it back. Save writes one element per group of settings. If ResetSettings is set, it deletes that
 * file instead of writing it. In either case it then hands the same settings object to
 * StoredCredentialsIO and RecentDistributedProjectIO. The file-based Load overload copies each
 * value it finds onto the given settings object and keeps the current value for any key that is
 * missing. The parameterless Load reads the main file first and then the other two loaders. Recent
 * project times are stored as UTC ticks and come back as local time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using ComponentBuilder.Properties;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Controls.Behaviours;
using SIMULTAN.Util;
using SIMULTAN.Util.Debugging;
using SIMULTAN.Util.Localize;
using SIMULTAN.Util.Files;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.UI;

namespace ComponentBuilder.Settings
{
    /// <summary>
    /// Load and saved the AppSettings into an XML file.
    /// </summary>
    public static class AppSettingsIO
    {
        /// <summary>
        /// Save the application settings to the file at componentmanager.user
        /// </summary>
        /// <param name="settings">The settings object</param>
        public static void Save(AppSettings settings)
        {
            // Create settings directory, if not existing
            if (!Directory.Exists(settings.SettingsDirectory))
                Directory.CreateDirectory(settings.SettingsDirectory);

            // SettingsDirectory already ends with a slash, so the file name is appended directly.
            // Load builds the same path.
            string fileName = settings.SettingsDirectory + "componentmanager.user";

            // If reset was checked -> delete settings file
            if (settings.ResetSettings)
            {
                // Delete settings file, if existing
                if (File.Exists(fileName))
                    File.Delete(fileName);
            }
            else
            {
                // This is the same path as fileName. XmlWriter.Create creates the file or
                // overwrites an existing one.
                string file = settings.SettingsDirectory + "componentmanager.user";

                // The document is written in the encoding given by AppSettings.Encoding, which is
                // UTF-16 (Encoding.Unicode). XmlDocument.Load detects that encoding from the file
                // when reading.
                var xmlSettings = new XmlWriterSettings
                {
                    Encoding = settings.Encoding,
                    Indent = true,
                    NewLineOnAttributes = false,
                };

                // Any exception while writing propagates to the caller. The credential and
                // distributed-project saves at the end of this method are then skipped.
                using (var wr = XmlWriter.Create(file, xmlSettings))
                {
                    wr.WriteStartDocument();
                    wr.WriteStartElement("UserSettings");

                    // Load reads each key back by the element path Parent/Key through
                    // LoadInnerText. Any name written here must therefore match the path used in
                    // Load, for example Theme/Name or WindowState/Left.
                    wr.WriteKeyValue("UICulture", LocalizationProvider.Instance.UICulture.Name);

                    wr.WriteStartElement("Theme");
                    // Only the theme name is stored. Load turns it back into a theme with
                    // UITheme.FromName, and assigning Theme applies it.
                    wr.WriteKeyValue("Name", settings.Theme.Name);
                    wr.WriteEndElement();  // </Theme>

                    wr.WriteStartElement("WindowState");

                    // The rectangle is split into four keys. Load replaces the whole rectangle
                    // only when Left is present, and it uses 100, 100, 1280 and 768 for any of the
                    // other keys that are missing.
                    wr.WriteKeyValue("Left", settings.MainWindowPositionSize.X);
                    wr.WriteKeyValue("Top", settings.MainWindowPositionSize.Y);
                    wr.WriteKeyValue("Width", settings.MainWindowPositionSize.Width);
                    wr.WriteKeyValue("Height", settings.MainWindowPositionSize.Height);
                    wr.WriteKeyValue("IsMaximized", settings.MainWindowIsMaximized);

                    wr.WriteEndElement();  // </WindowState>

                    wr.WriteStartElement("Version");

                    // The version is stored as four integers. Load rebuilds the Version only when
                    // Major is present.
                    wr.WriteKeyValue("Major", settings.Version.Major);
                    wr.WriteKeyValue("Minor", settings.Version.Minor);
                    wr.WriteKeyValue("Build", settings.Version.Build);
                    wr.WriteKeyValue("Revision", settings.Version.Revision);

                    wr.WriteEndElement();  // </Version>

                    wr.WriteStartElement("UserInterface");

                    // These two values live as static state on ScrollOnDragBehaviour. The
                    // AppSettings properties only read and write that state.
                    wr.WriteKeyValue("DragScrollArea", settings.DragScrollArea); 
                    wr.WriteKeyValue("DragScrollSpeed", settings.DragScrollSpeed);
                    wr.WriteKeyValue("ShowTermsDialog", settings.ShowTermsDialog);

                    wr.WriteEndElement(); // </UserInterface>

                    wr.WriteStartElement("RecentProjects");
                    // Each entry becomes a RecentProject element with Path and LastAccess
                    // attributes. The order written here does not matter, because Load sorts the
                    // entries by LastAccess.
                    foreach(var rp in settings.RecentProjects)
                        WriteRecentFileInfo(wr, rp);
                    wr.WriteEndElement();  // </RecentProjects>

                    wr.WriteStartElement("PropertyEditor");
                    // Any mode other than Key is saved as Alphabetic. On load, any text other than
                    // Key is mapped to Alphabetic.
                    wr.WriteKeyValue("SortMode", settings.PropertySortMode == PropertyEditorSortMode.Key ? "Key" : "Alphabetic");
                    wr.WriteEndElement();  // </PropertyEditor>

                    //Excel Tools
                    wr.WriteStartElement("ExcelTools");
                    wr.WriteKeyValue("OverwriteExcelResults", settings.OverwriteExcelResults);
                    wr.WriteEndElement();  // </ExcelTools>

                    wr.WriteStartElement("Debugging");
                    wr.WriteKeyValue("ShowDebugInfo", DebuggingManager.Instance.ShowDebugInfoValue);
                    wr.WriteEndElement();  // </Debugging>

                    wr.WriteStartElement("Updater");
                    wr.WriteKeyValue("Server", settings.UpdateServiceUri);
                    wr.WriteKeyValue("Branch", settings.UpdateServiceBranch);
                    wr.WriteEndElement();  // </Updater>

                    //Plugins
                    wr.WriteStartElement("Plugins");
                    wr.WriteStartElement("DisabledPlugins");

                    // Disabled plugin paths are stored relative to the folder that holds the entry
                    // assembly. Load combines them with that same folder to rebuild full paths.
                    string directoryUri = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                    foreach (var plugin in settings.DisabledPlugins)
                    {
                        wr.WriteKeyValue("Plugin", FileSystemNavigation.GetRelativePath(directoryUri, plugin.FullName));
                    }
                    wr.WriteEndElement();  // </DisabledPlugins>
                    wr.WriteEndElement();  // </Plugins>

                    wr.WriteEndElement();  // </UserSettings>
                    wr.WriteEndDocument();
                }
            }

            //Store other credentials
            StoredCredentialsIO.Save(settings);

            // Both of these calls also run when ResetSettings has just deleted the main settings
            // file.
            RecentDistributedProjectIO.Save(settings);
        }

        /// <summary>
        /// Loads the application settings from the file at componentmanager.user
        /// </summary>
        /// <param name="settings">The settings object</param>
        public static void Load(AppSettings settings)
        {
            // The overload swallows a missing main file, so credentials and distributed projects
            // are still loaded. All three loaders write into the same settings object.
            Load(settings, new FileInfo(settings.SettingsDirectory + "componentmanager.user"));
            StoredCredentialsIO.Load(settings);
            RecentDistributedProjectIO.Load(settings);
        }

        /// <summary>
        /// Loads the application settings from a given file
        /// </summary>
        /// <param name="settings">The settings object</param>
        /// <param name="settingsFile">The file from which to read</param>
        public static void Load(AppSettings settings, FileInfo settingsFile)
        {
            // The directory is created first, so a missing folder shows up as
            // FileNotFoundException, which is caught, rather than DirectoryNotFoundException.
            // Other failures, such as malformed XML or a number that cannot be parsed, escape to
            // the caller. Any values applied before the failure stay applied.
            try
            {
                // Create settings directory, if not existing
                if (!Directory.Exists(settings.SettingsDirectory))
                    Directory.CreateDirectory(settings.SettingsDirectory);

                var xmlSetting = new XmlDocument();
                xmlSetting.Load(settingsFile.FullName);

                // -- Load App Settings --
                var rootNode = xmlSetting.SelectSingleNode("/UserSettings") as XmlElement;

                // If the root element is not UserSettings, the file loads without error but
                // changes nothing.
                if (rootNode != null)
                {
                    //Locale
                    rootNode.LoadInnerText("UICulture", (x) => LocalizationProvider.Instance.UICulture = new CultureInfo(x));
                    // The Theme setter applies the new theme immediately, but only when it is a
                    // different instance from the current one.
                    rootNode.LoadInnerText("Theme/Name", (x) => {
                        settings.Theme = UITheme.FromName(x);
                    });

                    //Window Position
                    double left = 100, top = 100, width = 1280, height = 768;
                    // Only the result for Left decides whether the rectangle is replaced. Example:
                    // Left=50 and Width=800 with no Top or Height gives Rect(50, 100, 800, 768). A
                    // file without Left keeps the current rectangle even when Width is present.
                    bool readSize = rootNode.LoadInnerText("WindowState/Left", (x) => left = double.Parse(x, CultureInfo.InvariantCulture));
                    rootNode.LoadInnerText("WindowState/Top", (x) => top = double.Parse(x, CultureInfo.InvariantCulture));
                    rootNode.LoadInnerText("WindowState/Width", (x) => width = double.Parse(x, CultureInfo.InvariantCulture));
                    rootNode.LoadInnerText("WindowState/Height", (x) => height = double.Parse(x, CultureInfo.InvariantCulture));

                    if (readSize)
                        settings.MainWindowPositionSize = new System.Windows.Rect(left, top, width, height);

                    rootNode.LoadInnerText("WindowState/IsMaximized", (x) => settings.MainWindowIsMaximized = bool.Parse(x));

                    //Version
                    int major = 0, minor = 0, build = 0, revision = 0;
                    bool readVersion = rootNode.LoadInnerText("Version/Major", (x) => major = int.Parse(x, CultureInfo.InvariantCulture));
                    rootNode.LoadInnerText("Version/Minor", (x) => minor = int.Parse(x, CultureInfo.InvariantCulture));
                    rootNode.LoadInnerText("Version/Build", (x) => build = int.Parse(x, CultureInfo.InvariantCulture));
                    rootNode.LoadInnerText("Version/Revision", (x) => revision = int.Parse(x, CultureInfo.InvariantCulture));

                    if (readVersion)
                        settings.Version = new Version(major, minor, build, revision);



                    //User Interface
                    rootNode.LoadInnerText("UserInterface/DragScrollArea", (x) => settings.DragScrollArea = double.Parse(x, CultureInfo.InvariantCulture));
                    // Assigning these writes the static ScrollOnDragBehaviour values, so the
                    // change is not limited to one scroll area.
                    rootNode.LoadInnerText("UserInterface/DragScrollSpeed", (x) => settings.DragScrollSpeed = double.Parse(x, CultureInfo.InvariantCulture));
                    rootNode.LoadInnerText("UserInterface/ShowTermsDialog", (x) => settings.ShowTermsDialog = bool.Parse(x));

                    //RecentProjects
                    var rpNode = rootNode.SelectSingleNode("RecentProjects") as XmlElement;
                    if (rpNode != null)
                    {
                        // Entries are collected first so they can be sorted newest first. They are
                        // then appended after any entries already in RecentProjects.
                        List<RecentFileInfo> rpInfo = new List<RecentFileInfo>();
                        foreach (var node in rpNode.ChildNodes)
                        {
                            if (node is XmlElement)
                            {
                                // This returns null for files that no longer exist. Stale entries
                                // are therefore dropped on load and are missing from the next
                                // save.
                                var rp = ReadRecentFileInfo((XmlElement)node);
                                if (rp != null)
                                    rpInfo.Add(rp);
                            }
                        }

                        // Sorting by LastAccess in descending order puts the most recently opened
                        // project first in the list.
                        var sorted = rpInfo.OrderByDescending(x => x.LastAccess);
                        foreach (var rp in sorted)
                            settings.RecentProjects.Add(rp);
                    }

                    //PropertyEditor
                    rootNode.LoadInnerText("PropertyEditor/SortMode", (x) =>
                    {
                        if (x == "Key")
                            settings.PropertySortMode = PropertyEditorSortMode.Key;
                        else
                            settings.PropertySortMode = PropertyEditorSortMode.Alphabetic;
                    });

                    //Excel Tools
                    rootNode.LoadInnerText("ExcelTools/OverwriteExcelResults", (x) => settings.OverwriteExcelResults = bool.Parse(x));

                    // This assignment goes through AppSettings.ShowDebugInfo, which forwards the
                    // value to DebuggingManager.
                    rootNode.LoadInnerText("Debugging/ShowDebugInfo", (x) => settings.ShowDebugInfo = bool.Parse(x));

                    // The server and branch texts are taken exactly as stored, with no check on
                    // their form.
                    rootNode.LoadInnerText("Updater/Server", (x) => settings.UpdateServiceUri = x);
                    rootNode.LoadInnerText("Updater/Branch", (x) => settings.UpdateServiceBranch = x);

                    //Disabled Plugins
                    var pluginNode = rootNode.SelectSingleNode("Plugins/DisabledPlugins") as XmlElement;
                    if (pluginNode != null)
                    {
                        string directoryUri = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                        // Every Plugin element becomes a FileInfo. Nothing checks that the file
                        // exists or that the entry is not a duplicate.
                        foreach (var plugin in pluginNode.SelectNodes("Plugin"))
                        {
                            var pluginElement = plugin as XmlElement;
                            if (pluginElement != null)
                            {
                                // Path.Combine returns the stored text unchanged when it is
                                // already an absolute path. Relative entries are resolved against
                                // the entry assembly's folder.
                                settings.DisabledPlugins.Add(new FileInfo(Path.Combine(directoryUri, pluginElement.InnerText)));
                            }
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // Catch FileNotFoundException, if the settings files not exist, but bypass all other exceptions
                // Do nothing!
            }
        }

        /// <summary>
        /// Writes one RecentProject element. LastAccess is stored as UTC ticks (100-nanosecond
        /// units), so the stored value does not depend on the saving machine's time zone.
        /// </summary>
        private static void WriteRecentFileInfo(XmlWriter sw, RecentFileInfo info)
        {
            //Recent project entry
            sw.WriteStartElement("RecentProject");
            sw.WriteStartAttribute("Path");
            sw.WriteValue(info.File.FullName);
            sw.WriteEndAttribute();

            sw.WriteStartAttribute("LastAccess");
            sw.WriteValue(info.LastAccess.ToUniversalTime().Ticks);
            sw.WriteEndAttribute();
            sw.WriteEndElement();
        }

        /// <summary>
        /// Reverses WriteRecentFileInfo. new DateTime(ticks) has an unspecified kind, which
        /// ToLocalTime treats as UTC, so the result is the original moment in local time.
        /// </summary>
        private static RecentFileInfo ReadRecentFileInfo(XmlElement node)
        {
            //Read attributes
            long ticks = long.Parse(node.GetAttribute("LastAccess"));
            var file = new FileInfo(node.GetAttribute("Path"));

            if (file.Exists)
                return new RecentFileInfo(file, new DateTime(ticks).ToLocalTime());
            else
                return null;
        }
    }
}
