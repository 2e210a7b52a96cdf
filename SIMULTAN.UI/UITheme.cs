using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace SIMULTAN.UI
{
    /// <summary>
    /// A color theme of the user interface. Applying a theme sets the accent brush DT_Brush_Selection in the resources
    /// of the application.
    /// </summary>
    public sealed class UITheme
    {
        /// <summary>A light blue theme</summary>
        public static readonly UITheme LightBlue = new UITheme("LightBlue", Color.FromRgb(0x3C, 0xAE, 0xE6));
        /// <summary>An orange theme</summary>
        public static readonly UITheme Orange = new UITheme("Orange", Color.FromRgb(0xE6, 0x7E, 0x22));
        /// <summary>An orchid theme</summary>
        public static readonly UITheme Orchid = new UITheme("Orchid", Color.FromRgb(0xB0, 0x4F, 0xB8));
        /// <summary>The default theme: the light blue one, which the options page offers</summary>
        public static readonly UITheme Generic = LightBlue;

        /// <summary>
        /// All themes
        /// </summary>
        public static IReadOnlyList<UITheme> All { get; } = new UITheme[] { LightBlue, Orange, Orchid };

        /// <summary>
        /// The name of the theme (stored in the settings)
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The accent color of the theme
        /// </summary>
        public Color AccentColor { get; }

        private UITheme(string name, Color accentColor)
        {
            this.Name = name;
            this.AccentColor = accentColor;
        }

        /// <summary>
        /// Returns the theme with the given name
        /// </summary>
        /// <param name="name">The name of the theme</param>
        /// <returns>The theme, or <see cref="Generic"/> when no theme has this name</returns>
        public static UITheme FromName(string name)
        {
            return All.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase)) ?? Generic;
        }

        /// <summary>
        /// Applies the theme to the resources of the running application. Does nothing when no application runs.
        /// </summary>
        public void Apply()
        {
            var app = Application.Current;
            if (app == null)
                return;

            var brush = new SolidColorBrush(this.AccentColor);
            brush.Freeze();
            app.Resources["DT_Brush_Selection"] = brush;
        }
    }
}
