using System;
using System.Collections.Generic;
using System.Windows;

namespace SIMULTAN.UI
{
    /// <summary>
    /// A resource dictionary that loads each <see cref="Source"/> only once. Further dictionaries with the same source
    /// merge the dictionary that was loaded first instead of loading it again.
    /// </summary>
    public class CachedResourceDictionary : ResourceDictionary
    {
        private static Dictionary<Uri, ResourceDictionary> cache = new Dictionary<Uri, ResourceDictionary>();
        private Uri source;

        /// <summary>
        /// The location of the dictionary
        /// </summary>
        public new Uri Source
        {
            get { return this.source; }
            set
            {
                this.source = value;
                if (value == null)
                    return;

                if (!cache.TryGetValue(value, out var loaded))
                {
                    loaded = new ResourceDictionary() { Source = value };
                    cache.Add(value, loaded);
                }
                this.MergedDictionaries.Add(loaded);
            }
        }
    }
}
