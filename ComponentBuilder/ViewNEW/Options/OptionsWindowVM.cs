/*
 * Holds the options pages and the current selection, and applies all pages together: every page
 * may first veto the apply, then each page's Apply runs.
 */
using SIMULTAN.UI.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ComponentBuilder.ViewNEW.Options
{
    public class OptionsWindowVM : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;


        public ObservableCollection<BaseOptionsWidgetVM> Widgets { get; private set; }


        private BaseOptionsWidgetVM selectedWidget;
        public BaseOptionsWidgetVM SelectedWidget { get => selectedWidget; set { selectedWidget = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedWidget))); } }


        public OptionsWindowVM(IServicesProvider serviceProvider)
        {
            this.Widgets = new ObservableCollection<BaseOptionsWidgetVM>()
            {
                new EnvironmentGeneralWidgetVM(serviceProvider),
                new ResetSettingsVM(serviceProvider),
                null,
                new LicenseWidgetVM(serviceProvider),
                new DevelopmentTermsNoticeWidgetVM(serviceProvider)
            };
            this.SelectedWidget = Widgets.First();
        }

        public bool Apply()
        {
            foreach (var widget in Widgets.Where(x => x != null))
            {
                // The first page whose ConformApply returns true stops the apply before any page
                // is changed.
                if (widget.ConformApply()) return true;
            }

            bool res = false;
            foreach (var widget in Widgets.Where(x => x != null))
            {
                res |= widget.Apply();
            }

            return false;
        }
    }
}
