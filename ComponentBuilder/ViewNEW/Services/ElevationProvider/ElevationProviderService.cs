/*
 * Collects elevation providers at construction by scanning every loaded plugin assembly for types
 * marked as single or bulk elevation providers. Each matching type is instantiated into its list,
 * and a built-in provider is appended last to the single-provider list. A type that fails to
 * instantiate is logged to a file, reported through the message service and skipped, so one broken
 * plugin does not stop the rest from loading.
 */
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.IO;
using SIMULTAN.Util.Exceptions;
using static SIMULTAN.Lang;
using System.Reflection;
using SIMULTAN.Util.ElevationProvider;
using SIMULTAN.Plugins;

namespace ComponentBuilder.ViewNEW.Services.ElevationProvider
{
    public class ElevationProviderService : IElevationProviderService
    {
        /// <summary>
        /// The getter returns this same list as IEnumerable, so callers see the providers without a
        /// copy.
        /// </summary>
        private List<IElevationProvider> elevationProviders;
        public IEnumerable<IElevationProvider> ElevationProviders { get { return this.elevationProviders; } }
        private List<IBulkElevationProvider> bulkElevationProviders;
        public IEnumerable<IBulkElevationProvider> BulkElevationProviders { get { return this.bulkElevationProviders; } }

        public ElevationProviderService(ServicesProvider serviceProvider)
        {
            this.elevationProviders = new List<IElevationProvider>();
            this.bulkElevationProviders = new List<IBulkElevationProvider>();
            foreach(Assembly a in PluginManager.Instance.PluginAssemblies)
            {
                // GetTypes throws if a type in the assembly cannot be loaded; only the types that
                // could be loaded are scanned in that case.
                foreach(Type t in PluginManager.GetLoadableTypes(a))
                {
                    // The attribute alone is not enough: a marked type that does not implement the
                    // interface is skipped without any message.
                    if (t.GetCustomAttribute<ElevationProviderAttribute>() != null)
                    {
                        if (typeof(IElevationProvider).IsAssignableFrom(t))
                        {
                            // CreateInstance needs a public parameterless constructor; if it is
                            // missing or the constructor throws, the catch below handles it and
                            // the loop goes on.
                            try
                            {
                                this.elevationProviders.Add((IElevationProvider)Activator.CreateInstance(t));
                            }
                            catch (Exception e)
                            {
                                FileInfo logFile = ExceptionToFileWriter.Write(e);
                                // The message text gets the exception message and the path of the
                                // written log file.
                                serviceProvider.GetService<SIMULTAN.UI.Services.IMessageService>().ShowMessage(String.Format(EP_MAIN_MSGBOX_PROVIDER_NOT_LOADED, e.Message, logFile.FullName), GEO_MAIN_MSGBOX_UNHANDLED_EXCEPTION_TITLE);
                                Console.WriteLine("Unhandled exception: {0}\nSource: {1}\n\n{2}", e.Message, e.StackTrace, e.Source);
                                Console.WriteLine("Could not load elevation provider: " + t.FullName);
                            }
                        }
                    }
                    // Checked independently of the block above, so a type carrying both attributes
                    // and both interfaces is created twice, once per list.
                    if (t.GetCustomAttribute<BulkElevationProviderAttribute>() != null)
                    {
                        if (typeof(IBulkElevationProvider).IsAssignableFrom(t))
                        {
                            try
                            {
                                this.bulkElevationProviders.Add((IBulkElevationProvider)Activator.CreateInstance(t));
                            }
                            catch (Exception e)
                            {
                                FileInfo logFile = ExceptionToFileWriter.Write(e);
                                serviceProvider.GetService<SIMULTAN.UI.Services.IMessageService>().ShowMessage(String.Format(EP_MAIN_MSGBOX_PROVIDER_NOT_LOADED, e.Message, logFile.FullName), GEO_MAIN_MSGBOX_UNHANDLED_EXCEPTION_TITLE);
                                Console.WriteLine("Unhandled exception: {0}\nSource: {1}\n\n{2}", e.Message, e.StackTrace, e.Source);
                            }
                        }
                    }
                }
            }
            
            // Hardcoded provider
            this.elevationProviders.Add(GeolandElevationProvider.Instance);
        }
    }
}
