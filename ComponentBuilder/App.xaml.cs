/*
 * Starts the WPF desktop application and wires its main window, view model and services together.
 * OnStartup warns about an old .NET Framework, reads the command line, hooks the global exception
 * events, loads settings and the dark theme, builds the project data, main window and service
 * provider, loads plugins, and finally shows the window and, when needed, the terms dialog. Most
 * steps depend on earlier ones: settings are needed before plugins load, and the main window is
 * needed before the services that take it as their owner. On exit the settings are saved, while an
 * unhandled UI exception writes a log and kills the process instead.
 */
using ComponentBuilder.Settings;
using ComponentBuilder.ViewNEW;
using ComponentBuilder.ViewNEW.AutoUpdate;
using ComponentBuilder.ViewNEW.MainWindowContent;
using ComponentBuilder.ViewNEW.PluginManagers;
using ComponentBuilder.ViewNEW.Services;
using ComponentBuilder.ViewNEW.Services.ElevationProvider;
using ComponentBuilder.ViewNEW.Terms;
using GeometryViewer.Service;
using Microsoft.Win32;
using ParameterStructure.Component;
using SIMULTAN;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.Windows;
using SIMULTAN.UI.Services;
using SIMULTAN.UI.Services.GenericWPFService;
using SIMULTAN.Plugins;
using SIMULTAN.Project.ProjectData;
using SIMULTAN.Util;
using SIMULTAN.Util.Exceptions;
using SIMULTAN.Util.Localize;
using SitePlanner.Services;
using SIMULTAN.Project.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ComponentBuilder
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The check only shows a warning box; startup goes on whatever the installed version
            // is.
            CheckNETVersion();

            List<DirectoryInfo> debugFolders = new List<DirectoryInfo>();
            string startupFile = null;

            var args = Environment.GetCommandLineArgs();
            var appAssembly = Assembly.GetEntryAssembly();

            // Index 0 is the executable, so parsing starts at 1. For example "-PluginDebug
            // Plugins\Test model.simultan" adds the folder <exe dir>\Plugins\Test and sets
            // startupFile to "model.simultan". The argument is lower-cased only for matching, so
            // the startup file keeps its original casing, and when several plain arguments are
            // given the last one wins.
            if (args != null && args.Length > 1)
            {
                for (int i = 1; i < args.Length; i++)
                {
                    string argument = args[i].ToLower();
                    switch (argument)
                    {
                        case "-plugindebug":
                            {
                                // The folder name is the next argument, so the index is advanced
                                // to consume it. If "-plugindebug" is the last argument nothing is
                                // added and the loop ends.
                                i++;
                                if (args.Length > i)
                                {
                                    try
                                    {
                                        // Relative folders resolve against the executable's
                                        // directory; Path.Combine returns an absolute second
                                        // argument unchanged.
                                        var directory = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(appAssembly.Location), args[i]));
                                        debugFolders.Add(directory);
                                        Console.WriteLine("Enabled plugin debugging for {0}", directory.FullName);
                                    }
                                    catch (Exception ex)
                                    {
                                        Console.WriteLine("Failed to parse plugin debug dir: {0}", args[i]);
                                        Console.WriteLine(ex.Message);
                                        Console.WriteLine(ex.StackTrace);
                                    }
                                }
                            }
                            break;
                        // The flag is consumed here only so that it is not taken as the startup
                        // file.
                        case "-noupdate":
                            break;
                        default:
                            startupFile = args[i];
                            break;
                    }
                }
            }

            // Handle exceptions
            DispatcherUnhandledException += Dispatcher_UnhandledException;
            // The handler is registered both on the application and directly on its dispatcher.
            this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;

            //Localization dictionary for the Units.
            LocalizationProvider.Instance.RegisterDictionary(new LocalizationAssembly("SIMULTAN.Lang", typeof(SIMULTAN.Lang).Assembly));

            // Defaults come from defaultsettings.xml next to the executable; a failure is logged
            // to a file and reported to the user, and startup continues.
            if (Assembly.GetEntryAssembly() != null)
            {
                try
                {
                    AppSettingsIO.Load(AppSettings.Instance, new FileInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "defaultsettings.xml")));
                }
                catch (Exception ex)
                {
                    var exLogFile = ExceptionToFileWriter.Write(ex);
                    Console.WriteLine(DTMessageBox.Show(null, string.Format("Failed to load default settings:\n{0}\n\n" +
                                                                                       "Please send the exception log at\n\n {1}\n\n to your software distributor.",
                                                                ex.Message, exLogFile.FullName), "SIMULTAN Error", MessageBoxButton.OK, MessageBoxImage.Stop, MessageBoxResult.OK, true));
                }
            }

            // Runs after the defaults so it acts on an instance that already holds them.
            AppSettingsIO.Load(AppSettings.Instance);

            // The thread cultures are copied from the localization provider only after settings
            // are loaded.
            Thread.CurrentThread.CurrentCulture = LocalizationProvider.Instance.Culture;
            Thread.CurrentThread.CurrentUICulture = LocalizationProvider.Instance.UICulture;

            //Cleanup Application
            Updater.Cleanup(new DirectoryInfo(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)));

            // Setup window
            var reswin = new CachedResourceDictionary()
            {
                Source = new Uri("pack://application:,,,/SIMULTAN.UI;Component/Stylesheets/DarkTheme.xaml", UriKind.RelativeOrAbsolute)
            };
            Current.Resources.MergedDictionaries.Add(reswin);

            // The provider is handed to the view model while still empty; the services are
            // registered further down, before the window is shown.
            var serviceProvider = new ServicesProvider();
            var projectData = new ProjectDataManager(ComponentManagerType.ADMINISTRATOR);

            var viewModel = new MainWindowVM(projectData, serviceProvider);
            viewModel.StartupFile = startupFile;

            //Initialize window
            var mainWindow = new MainWindow(viewModel);

            //Setup services
            serviceProvider.AddService<Window>(mainWindow);
            serviceProvider.AddService(viewModel);
            serviceProvider.AddService(projectData.ComponentAndNetworkManager);
            serviceProvider.AddService<IAssetManagerService>(viewModel);
            // The message, login, authentication and selection services receive the main window,
            // which is why the window is built before they are registered.
            serviceProvider.AddService<IMessageService>(new MessageBoxMessageService(mainWindow));
            serviceProvider.AddService<IOpenFileService>(new OpenFileService());
            serviceProvider.AddService<ISaveFileService>(new SaveFileService());
            serviceProvider.AddService<IAuthenticationService>(new AuthenticationService(mainWindow));
            serviceProvider.AddService<IDistributedServerLoginService>(new DistributedServerLoginService(mainWindow));
            serviceProvider.AddService<IEditorWidgetService>(new EditorWidgetService(viewModel));
            serviceProvider.AddService<IStartExternalProcessService>(new StartExternalProcessService());
            serviceProvider.AddService<ISelectFolderService>(new SelectFolderService());
            serviceProvider.AddService<IProjectService>(new ProjectService(viewModel));
            serviceProvider.AddService<IJumpToService>(new JumpToService(viewModel, serviceProvider));

            var geometryViewerService = new GeometryViewerService(args, serviceProvider, true);
            serviceProvider.AddService<GeometryViewer.IGeometryViewerService>(geometryViewerService);

            serviceProvider.AddService<ISitePlannerService>(new SitePlannerService(serviceProvider, projectData.SitePlannerCommunicator, projectData.GeometryCommunicator));
            serviceProvider.AddService<IComponentSelectionService>(new ComponentSelectionService(viewModel, mainWindow));
            serviceProvider.AddService<IValueFieldSelectionService>(new ValueFieldSelectionService(serviceProvider, projectData.ValueManager, mainWindow));
            serviceProvider.AddService<INetworkSelectionService>(new NetworkSelectionService(viewModel, mainWindow));
            serviceProvider.AddService<IAnchorablesService>(mainWindow);

            // Wait for MainWindowVM to be set up
            viewModel.ValueMappingToolVM.Loaded();

            // The geometry viewer service is also the project data's model store, so the same
            // instance serves both roles.
            projectData.GeometryCommunicator.ModelStore
                = geometryViewerService; //Hook the geometry viewer into the project data

            // This returns the main window registered above as the Window service; closing it
            // shuts the whole application down.
            var window = serviceProvider.GetService<Window>();
            window.Closed += Window_Closed;

            // Debug folders from the command line must be in PluginDirectories before Initialize
            // runs, and the disabled plugin list comes from the settings loaded earlier.
            foreach (var directory in debugFolders)
                PluginManager.PluginDirectories.Add(directory);
            PluginManager.Initialize(new PluginData(serviceProvider), AppSettings.Instance.DisabledPlugins);
            // Its constructor scans the plugin assemblies, so it is created after they are loaded.
            serviceProvider.AddService<IElevationProviderService>(new ElevationProviderService(serviceProvider));

            Updater.CleanupPluginDirectories();

            //Check for updates
            viewModel.CheckForUpdates();

            //Show window
            window.Show();

            // The terms dialog is skipped while a debugger is attached.
            if (!Debugger.IsAttached)
            {
                bool showTerms = (AppSettings.Instance.ShowTermsDialog || AppSettings.Instance.Version == null || AppSettings.Instance.Version.Major != Assembly.GetExecutingAssembly().GetName().Version.Major ||
                                  AppSettings.Instance.Version.Minor != Assembly.GetExecutingAssembly().GetName().Version.Minor ||
                                  AppSettings.Instance.Version.Build != Assembly.GetExecutingAssembly().GetName().Version.Build);
                if (showTerms)
                {
                    TermsDialog termsDialog = new TermsDialog(false) { Owner = window };
                    termsDialog.ShowDialog();

                    if (termsDialog.WindowDialogResult == false)
                        // The user pressed Abort, so close the application
                        window.Close();
                    else
                        AppSettings.Instance.ShowTermsDialog = !termsDialog.IsCheckBoxTicked;

                    // The current version is stored so the dialog is not shown again on the next
                    // start of the same build, unless the flag asks for it.
                    AppSettings.Instance.Version = Assembly.GetExecutingAssembly().GetName().Version;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Shutting down here leads to OnExit, where the settings are saved.
            Current.Shutdown();
        }

        /// <summary>
        /// Saves the settings, including the terms flag and version set at startup; a process ended
        /// by the unhandled exception handler does not reach this.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            AppSettingsIO.Save(AppSettings.Instance);
            base.OnExit(e);
        }

        private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
        }

        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marks each unobserved task exception as observed; nothing is logged or shown.
            e.SetObserved();
        }

        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // With a debugger attached the exception is left unhandled so it reaches the debugger.
            if (!Debugger.IsAttached)
            {
                // The message box is shown only when a log file was written; the process is killed
                // in either case.
                var logFile = ExceptionToFileWriter.Write(e.Exception);
                if (logFile != null)
                    System.Windows.MessageBox.Show($"An unhandled exception happened :(\nExiting application\n\nThe error log can be found at {Path.GetFullPath(logFile.FullName)}", "Unhandled Exception", MessageBoxButton.OK, MessageBoxImage.Stop);

                var process = Process.GetCurrentProcess();
                // Killing the process ends it at once, so OnExit does not run and the settings are
                // not saved.
                process.Kill();
            }
        }

        private static void CheckNETVersion()
        {
            const string subkey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\";

            // Reads the "Release" value of the .NET Framework 4 setup key in the 32-bit view of
            // HKLM.
            using (var ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(subkey))
            {
                // A missing key or "Release" value is reported as a version below 4.5.
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    var release = (int)ndpKey.GetValue("Release");
                    // Below the 4.7.2 threshold the warning names the installed version; for
                    // example a release of 460798 is shown as "4.7".
                    if (release < 461808)
                        MessageBox.Show($".NET Framework Version 4.7.2 not found. Current version is {CheckFor45PlusVersion(release)}", ".NET Version not found");
                }
                else
                    MessageBox.Show(@".NET Framework Version 4.7.2 not found. Current version is below 4.5", ".NET Version not found");
            }

            // Checking the version using >= will enable forward compatibility, 
            // however you should always compile your code on newer versions of
            // the framework to ensure your app works the same.
            string CheckFor45PlusVersion(int releaseKey)
            {
                // Thresholds are checked from highest to lowest, so the first one the release key
                // reaches decides the name.
                if (releaseKey >= 461808)
                    return "4.7.2 or later";
                if (releaseKey >= 461308)
                    return "4.7.1";
                if (releaseKey >= 460798)
                    return "4.7";
                if (releaseKey >= 394802)
                    return "4.6.2";
                if (releaseKey >= 394254)
                    return "4.6.1";
                if (releaseKey >= 393295)
                    return "4.6";
                if (releaseKey >= 379893)
                    return "4.5.2";
                if (releaseKey >= 378675)
                    return "4.5.1";
                if (releaseKey >= 378389)
                    return "4.5";
                // This code should never execute. A non-null release key should mean
                // that 4.5 or later is installed.
                return "No 4.5 or later version detected";
            }
        }
    }
}
