/*
 * Builds a localized button label that joins a text resource with the current keyboard shortcut
 * stored in UserSettings. The markup extension keeps a resource key and the name of a UserSettings
 * gesture property, and FormatOutput resolves both each time it formats and merges them through a
 * shared format string.
 */
using System;
using System.Windows.Input;
using System.Reflection;
using SIMULTAN.Util.Localize;
using SIMULTAN.Util;
using SIMULTAN;
using XAMLMarkupExtensions.Base;
using GeometryViewer.Model;

namespace GeometryViewer.Util
{
    public class ShortcutLocExtension : LocExtension
    {
        private string shortcutKey;
        public string ShortcutKey
        {
            get => shortcutKey;
            set
            {
                this.shortcutKey = value;
                this.OnPropertyChanged(nameof(ShortcutKey));
            }
        }
        
        /// <summary>
        /// The field is set directly, so no PropertyChanged is raised while the extension is being
        /// constructed.
        /// </summary>
        public ShortcutLocExtension(string key, string shortcutKey) : base(key)
        {
            this.shortcutKey = shortcutKey;
        }

        public override object FormatOutput(TargetInfo endPoint, TargetInfo info)
        {
            string format = Lang.GEO_SHORTCUT_BUTTON_FORMAT;
            string str = LocExtension.GetResource(this.Key).ToString();

            // The property is found by name through reflection. The gesture properties are static,
            // so GetValue ignores the Instance argument.
            var property = typeof(UserSettings).GetProperty(shortcutKey);
            if (property == null)
                throw new Exception(Lang.GEO_SHORTCUT_PROPERTY_NOT_FOUND);

            string shortcut = "";
            var gesture = (InputGesture)property.GetValue(UserSettings.Instance);
            // A null value or any gesture that is neither a KeyGesture nor a SingleKeyGesture
            // reaches the else branch and throws.
            if (gesture is KeyGesture)
                shortcut = ((KeyGesture)gesture).GetDisplayStringForCulture(LocalizationProvider.Instance.UICulture);
            else if (gesture is SingleKeyGesture)
                shortcut = ((SingleKeyGesture)gesture).Key.ToString();
            else
                throw new Exception(Lang.GEO_SHORTCUT_PROPERTY_NOT_FOUND);

            // The resource text becomes argument 0 and the shortcut text becomes argument 1 of the
            // format string.
            return string.Format(format, str, shortcut);
        }
    }
}
