using System.Windows.Markup;
using System.Windows.Media;
using XAMLMarkupExtensions.Base;

namespace SIMULTAN.Util.Localize
{
    /// <summary>
    /// Markup extension that provides a localized resource of the <see cref="LocalizationProvider"/>, e.g.
    /// <c>{loc:Loc Key=CM_TITLE}</c>. The targets are updated when the language changes.
    /// </summary>
    [MarkupExtensionReturnType(typeof(object))]
    public class LocExtension : NestedMarkupExtension
    {
        private string key;

        /// <summary>
        /// Name of the resource
        /// </summary>
        [ConstructorArgument("key")]
        public string Key
        {
            get { return this.key; }
            set
            {
                if (this.key != value)
                {
                    this.key = value;
                    OnPropertyChanged(nameof(Key));
                }
            }
        }

        /// <summary>
        /// Creates an extension without key
        /// </summary>
        public LocExtension()
        {
            LocalizationProvider.Instance.AddExtension(this);
        }

        /// <summary>
        /// Creates an extension for a resource
        /// </summary>
        /// <param name="key">Name of the resource</param>
        public LocExtension(string key) : this()
        {
            this.key = key;
        }

        /// <summary>
        /// Returns a resource of the <see cref="LocalizationProvider"/> in the current UI culture
        /// </summary>
        /// <param name="key">Name of the resource</param>
        /// <returns>The resource, or the key in brackets when no dictionary holds it</returns>
        public static object GetResource(string key)
        {
            return LocalizationProvider.Instance.GetResource(key) ?? ("[" + key + "]");
        }

        /// <summary>
        /// Returns the resource converted for the target: text for string properties, an image source for image
        /// properties, the resource itself otherwise
        /// </summary>
        /// <param name="endPoint">The final target</param>
        /// <param name="info">The direct target</param>
        public override object FormatOutput(TargetInfo endPoint, TargetInfo info)
        {
            var value = GetResource(this.Key);
            var targetType = endPoint?.TargetPropertyType;

            if (targetType == typeof(string))
                return value.ToString();
            if (targetType != null && typeof(ImageSource).IsAssignableFrom(targetType))
                return LocalizationProvider.ToImageSource(value);
            return value;
        }
    }
}
