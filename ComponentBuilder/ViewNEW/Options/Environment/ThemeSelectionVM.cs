/*
 * Pairs a display name with a UI theme for one entry of the theme choice list.
 */
using SIMULTAN.UI;
using System;

namespace ComponentBuilder.ViewNEW.Options.Environment
{
    public class ThemeSelectionVM
    {
        public string Name { get; private set; }
        public UITheme Theme { get; private set; }

        public ThemeSelectionVM(string name, UITheme theme)
        {
            this.Name = name;
            this.Theme = theme;
        }
    }
}
