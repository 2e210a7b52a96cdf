using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SIMULTAN.Util.Localize
{
    /// <summary>
    /// Gives access to the localized resources of all registered dictionaries in the culture the user has chosen.
    /// When the culture changes, all <see cref="LocExtension"/>s update their targets.
    /// </summary>
    public class LocalizationProvider : PropertyChangedBase
    {
        /// <summary>
        /// The single instance
        /// </summary>
        public static LocalizationProvider Instance { get; } = new LocalizationProvider();

        private readonly List<LocalizationAssembly> dictionaries = new List<LocalizationAssembly>();
        private readonly List<WeakReference<LocExtension>> extensions = new List<WeakReference<LocExtension>>();
        private CultureInfo culture;
        private CultureInfo uiCulture;

        private LocalizationProvider()
        {
            this.culture = CultureInfo.CurrentCulture;
            this.uiCulture = CultureInfo.CurrentUICulture;
        }

        /// <summary>
        /// The culture used for formatting numbers and dates
        /// </summary>
        public CultureInfo Culture
        {
            get { return this.culture; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (!Equals(this.culture, value))
                {
                    this.culture = value;
                    this.NotifyPropertyChanged(nameof(Culture));
                }
            }
        }

        /// <summary>
        /// The language of the texts and images. Changing it updates all <see cref="LocExtension"/>s.
        /// </summary>
        public CultureInfo UICulture
        {
            get { return this.uiCulture; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (!Equals(this.uiCulture, value))
                {
                    this.uiCulture = value;
                    this.NotifyPropertyChanged(nameof(UICulture));
                    UpdateExtensions();
                }
            }
        }

        /// <summary>
        /// The cultures that at least one registered dictionary has resources for
        /// </summary>
        public List<CultureInfo> AvailableCultures
        {
            get
            {
                lock (this.dictionaries)
                {
                    return this.dictionaries.SelectMany(x => x.GetCultures()).Distinct().ToList();
                }
            }
        }

        /// <summary>
        /// Adds a dictionary. Resources are looked up in the order the dictionaries were registered.
        /// </summary>
        public void RegisterDictionary(LocalizationAssembly dictionary)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            lock (this.dictionaries)
            {
                // Several parts of the program register the same resources; they are only looked up once
                if (this.dictionaries.Any(x => x.BaseName == dictionary.BaseName && x.Assembly == dictionary.Assembly))
                    return;
                this.dictionaries.Add(dictionary);
            }
            UpdateExtensions();
        }

        /// <summary>
        /// Returns a resource in <see cref="UICulture"/>
        /// </summary>
        /// <param name="key">Name of the resource</param>
        /// <returns>The resource of the first dictionary that has it, or null when none has it</returns>
        public object GetResource(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;

            List<LocalizationAssembly> current;
            lock (this.dictionaries)
            {
                current = this.dictionaries.ToList();
            }

            foreach (var dictionary in current)
            {
                var value = dictionary.GetObject(key, this.UICulture);
                if (value != null)
                    return value;
            }
            return null;
        }

        /// <summary>
        /// Returns an image resource as image source for WPF
        /// </summary>
        /// <param name="key">Name of the resource</param>
        /// <returns>The image, or null when no dictionary holds an image of this name</returns>
        public ImageSource ResourceToImageSource(string key)
        {
            return ToImageSource(GetResource(key));
        }

        internal static ImageSource ToImageSource(object resource)
        {
            if (resource is ImageSource source)
                return source;

            byte[] data = null;
            if (resource is byte[] bytes)
                data = bytes;
            else if (resource is System.Drawing.Image image)
            {
                using (var stream = new MemoryStream())
                {
                    image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    data = stream.ToArray();
                }
            }
            else if (resource is System.Drawing.Icon icon)
            {
                using (var bitmap = icon.ToBitmap())
                    return ToImageSource(bitmap);
            }

            if (data == null)
                return null;

            var result = new BitmapImage();
            using (var stream = new MemoryStream(data))
            {
                result.BeginInit();
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = stream;
                result.EndInit();
            }
            result.Freeze();
            return result;
        }

        internal void AddExtension(LocExtension extension)
        {
            lock (this.extensions)
            {
                this.extensions.RemoveAll(x => !x.TryGetTarget(out _));
                this.extensions.Add(new WeakReference<LocExtension>(extension));
            }
        }

        private void UpdateExtensions()
        {
            List<LocExtension> alive = new List<LocExtension>();
            lock (this.extensions)
            {
                foreach (var reference in this.extensions)
                    if (reference.TryGetTarget(out var extension))
                        alive.Add(extension);
            }

            foreach (var extension in alive)
                extension.UpdateNewValue();
        }
    }
}
