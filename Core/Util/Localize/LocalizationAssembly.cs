using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace SIMULTAN.Util.Localize
{
    /// <summary>
    /// A dictionary of localized resources: the resource file with the given base name in an assembly
    /// (and its satellite assemblies for other cultures)
    /// </summary>
    public class LocalizationAssembly
    {
        /// <summary>
        /// The base name of the resources, e.g. "SIMULTAN.Lang"
        /// </summary>
        public string BaseName { get; }

        /// <summary>
        /// The assembly holding the resources of the neutral culture
        /// </summary>
        public Assembly Assembly { get; }

        /// <summary>
        /// The resource manager reading the resources
        /// </summary>
        public ResourceManager ResourceManager { get; }

        /// <summary>
        /// Creates a dictionary
        /// </summary>
        /// <param name="baseName">The base name of the resources, i.e. the root namespace followed by the file name of the .resx file</param>
        /// <param name="assembly">The assembly holding the resources</param>
        public LocalizationAssembly(string baseName, Assembly assembly)
        {
            if (baseName == null)
                throw new ArgumentNullException(nameof(baseName));
            if (assembly == null)
                throw new ArgumentNullException(nameof(assembly));

            this.BaseName = baseName;
            this.Assembly = assembly;
            this.ResourceManager = new ResourceManager(baseName, assembly);
        }

        /// <summary>
        /// Returns a resource
        /// </summary>
        /// <param name="key">Name of the resource</param>
        /// <param name="culture">The culture. Missing resources fall back to the parent cultures and the neutral resources</param>
        /// <returns>The resource, or null when this dictionary does not hold it</returns>
        public object GetObject(string key, CultureInfo culture)
        {
            try
            {
                return this.ResourceManager.GetObject(key, culture);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the cultures this dictionary has resources for: the neutral language of the assembly and every culture
        /// with a satellite assembly in a sub folder of the assembly's folder
        /// </summary>
        public IEnumerable<CultureInfo> GetCultures()
        {
            var neutral = this.Assembly.GetCustomAttribute<NeutralResourcesLanguageAttribute>();
            yield return new CultureInfo(neutral != null && !string.IsNullOrEmpty(neutral.CultureName) ? neutral.CultureName : "en");

            string location = string.IsNullOrEmpty(this.Assembly.Location) ? null : Path.GetDirectoryName(this.Assembly.Location);
            if (location == null || !Directory.Exists(location))
                yield break;

            string satelliteName = this.Assembly.GetName().Name + ".resources.dll";
            foreach (var dir in Directory.EnumerateDirectories(location))
            {
                if (!File.Exists(Path.Combine(dir, satelliteName)))
                    continue;

                CultureInfo culture = null;
                try
                {
                    culture = CultureInfo.GetCultureInfo(Path.GetFileName(dir));
                }
                catch (CultureNotFoundException) { }

                if (culture != null)
                    yield return culture;
            }
        }
    }
}
