/*
 * Owns one viewer window per resource key and keeps them in the instances dictionary. The
 * constructor registers the localization dictionary, loads user settings, applies an optional
 * "-lang" argument and sets the thread cultures. Any error during construction is written to a
 * file and shown to the user. Open reuses an instance that already shows the resource, either as
 * its primary model or, in PrimaryAndLinked mode, as a linked model. Otherwise it creates a window
 * whose Closed event removes that instance from the dictionary again. Import caching is forwarded
 * to a GeometryImporterCache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ParameterStructure.Assets;
using GeometryViewer.IO;
using GeometryViewer.Model;
using System.IO;
using SIMULTAN.DataExchange;
using System.Diagnostics;
using System.ComponentModel;

using GeometryViewer.Algorithms.Importing;
using System.Windows.Interop;
using SIMULTAN.UI;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.Globalization;
using SIMULTAN.Util.Exceptions;
using System.Threading;
using System.Windows;
using GeometryViewer.Plugins;
using GeometryViewer.View;
using SIMULTAN.Util.Localize;
using SIMULTAN;
using SIMULTAN.UI.Services.GenericWPFService;
using System.Windows.Threading;

namespace GeometryViewer.Service
{
    public partial class GeometryViewerService : IGeometryViewerService, IGeometryModelStore
    {
        /// <summary>
        /// Maps resource key to viewer instance. Entries are added in Open and removed in
        /// MainWindow_Closed.
        /// </summary>
        private Dictionary<int, GeometryViewerInstance> instances;
        /// <summary>
        /// Shared import cache. It clears all entries once it already holds 10 when a new one is
        /// added.
        /// </summary>
        private GeometryImporterCache geometryCache;

        public IServicesProvider ServiceProvider { get; private set; }

        #region Warning event

        public delegate void ImporterWarningEventHandler(IEnumerable<string> messages);
        public event ImporterWarningEventHandler ImporterWarning;
        public void OnImporterWarning(IEnumerable<string> messages)
        {
            this.ImporterWarning?.Invoke(messages);
        }
        #endregion

        /// <summary>
        /// Example: the arguments "-lang de-DE" set the UI culture to de-DE.
        /// </summary>
        public GeometryViewerService(string[] args, IServicesProvider serviceProvider, bool enablePlugins = true)
        {
            // The check sits outside the try, so the exception reaches the caller; the catch block
            // below itself relies on serviceProvider.
            if (serviceProvider == null)
                throw new ArgumentNullException(string.Format("{0} may not be null", nameof(serviceProvider)));

            try
            {
                instances = new Dictionary<int, GeometryViewerInstance>();
                geometryCache = new GeometryImporterCache();
                
                ServiceProvider = serviceProvider;

                //Load the dictionaries
                LocalizationProvider.Instance.RegisterDictionary(new LocalizationAssembly("SIMULTAN.Lang", typeof(SIMULTAN.Lang).Assembly));

                //Load the user settings
                UserSettingsIO.Load(AppSettings.Instance, UserSettings.Instance);

                //Load the given localization
                int langIndx = Array.IndexOf(args, "-lang");
                if (langIndx != -1)
                {
                    // When "-lang" is the last argument, a message is shown and the constructor
                    // returns early. That skips setting the thread cultures and initializing the
                    // plugin manager.
                    if (args.Length <= langIndx + 1)
                    {
                        serviceProvider.GetService<IMessageService>().ShowMessage(String.Format(SIMULTAN.Lang.GEO_MAIN_MSGBOX_NO_LANG_CODE, AppDomain.CurrentDomain.FriendlyName), Lang.GEO_MAIN_MSGBOX_WRONG_PARAMETERS);
                        return;
                    }

                    // An unknown culture name throws here and is handled by the catch below.
                    CultureInfo langCulture = new CultureInfo(args[langIndx + 1]);
                    LocalizationProvider.Instance.UICulture = langCulture;
                }

                // Runs after the optional override, so the current thread uses the culture chosen
                // by "-lang".
                Thread.CurrentThread.CurrentCulture = LocalizationProvider.Instance.Culture;
                Thread.CurrentThread.CurrentUICulture = LocalizationProvider.Instance.UICulture;

                //Init plugin manager
                var plugins = PluginManager.Instance;
            }
            catch (Exception ex)
            {
                // Exception details are written to a file whose path is shown to the user. The
                // exception is not rethrown, so the service is still constructed.
                var file = ExceptionToFileWriter.Write(ex);
                serviceProvider.GetService<IMessageService>().ShowMessage(string.Format(SIMULTAN.Lang.GEO_MAIN_MSGBOX_UNHANDLED_EXCEPTION, ex.Message, file.FullName), SIMULTAN.Lang.GEO_MAIN_MSGBOX_UNHANDLED_EXCEPTION_TITLE);
                Console.WriteLine("Unhandled exception: {0}\nSource: {1}\n\n{2}", ex.Message, ex.StackTrace, ex.Source);
            }
        }

        /// <summary>
        /// Primary only checks for a window opened for the key itself. PrimaryAndLinked also
        /// returns true when any open instance holds the key among its GeometryModels.
        /// </summary>
        public bool IsOpen(ResourceFileEntry resource, OpenMode mode)
        {
            if (resource == null)
                throw new ArgumentNullException(string.Format("{0} may not be null", nameof(resource)));
            if (resource.Key == -1)
                throw new ArgumentException("Invalid resource key");

            var onlyPrimary = instances.ContainsKey(resource.Key);
            if (mode == OpenMode.Primary) return onlyPrimary;
            else if (mode == OpenMode.PrimaryAndLinked)
            {
                if (onlyPrimary) return onlyPrimary;

                // Example: if key 5 is linked into the instance opened for key 3, this returns
                // true.
                return instances.Any(x => x.Value.GeometryModels.ContainsKey(resource.Key));
            }

            // Any other mode gives false.
            return false;
        }

        public GeometryViewerInstance Open(int resource, OpenMode mode, IComponentGeometryExchange communicator)
        {
            MainWindow wnd = null;

            try
            {
                // An existing window for the same key is returned instead of opening a second one.
                if (instances.TryGetValue(resource, out var instance))
                    return instance;

                // If the mode is primary _and_ linked -> check linked
                if (mode == OpenMode.PrimaryAndLinked)
                {
                    // The first instance that holds the resource as a linked model is returned.
                    foreach (var geom in instances)
                    {
                        if (geom.Value.GeometryModels.ContainsKey(resource))
                            return geom.Value;
                    }
                }

                //Create new
                var provider = new ServicesProvider(ServiceProvider);

                var viewer = new GeometryViewerInstance(resource, communicator);
                var vm = new MainWindowVM(viewer, ServiceProvider, this);
                wnd = new MainWindow(vm);
                viewer.Window = wnd;

                // The Closed handler later finds the instance by this window, so the window must
                // be assigned before closing can occur.
                wnd.Closed += MainWindow_Closed;
                instances.Add(resource, viewer);

                provider.AddService<IMessageService>(new MessageBoxMessageService(wnd));


                wnd.Show();
                wnd.BringIntoView();

                return viewer;
            }
            catch (System.Exception ex) when (!Debugger.IsAttached)
            {
                // Reached only when no debugger is attached; with one attached, the exception
                // propagates to the caller.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);

                var file = ExceptionToFileWriter.Write(ex);
                ServiceProvider.GetService<IMessageService>().ShowMessage(string.Format(SIMULTAN.Lang.GEO_FATAL_STARTUP_ERROR, file.FullName), SIMULTAN.Lang.GEO_FATAL_STARTUP_ERROR_TITLE);
                // wnd is still null if the failure happened before the window was constructed. A
                // null return signals the failure to the caller.
                wnd?.Close();
                return null;
            }
        }
        public GeometryViewerInstance Open(ResourceFileEntry resource, OpenMode mode, IComponentGeometryExchange communicator)
        {
            if (resource == null)
                throw new ArgumentNullException(string.Format("{0} may not be null", nameof(resource)));
            if (resource.Key == -1)
                throw new ArgumentException("Invalid resource key");

            return this.Open(resource.Key, mode, communicator);
        }

        public bool CloseAll(CancelEventArgs e)
        {
            // ToList copies the entries, so removals from instances while windows close do not
            // disturb the loop.
            foreach (var instance in instances.ToList())
            {
                instance.Value.Close(e);
                // Stops at the first instance that sets Cancel. Instances closed before it stay
                // closed, and false is returned.
                if (e.Cancel) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null when nothing is cached for this file.
        /// </summary>
        public GeometryImporterResult TryGetCachedImportedGeometry(FileInfo file)
        {
            return geometryCache.TryGetCachedImportedGeometry(file);
        }

        public void CacheImportedGeometry(FileInfo file, GeometryImporterResult geometry)
        {
            geometryCache.CacheImportedGeometry(file, geometry);
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Windows are matched by reference; First throws if the sender belongs to no tracked
            // instance.
            var instance = instances.First(x => x.Value.Window == sender);
            instances.Remove(instance.Key);
        }

    }
}
