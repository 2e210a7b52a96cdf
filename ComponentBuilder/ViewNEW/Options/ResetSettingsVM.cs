/*
 * Options page whose commands set flags in the app settings for a layout reset, credential
 * clearing or a full settings reset; the layout and settings commands also reset the geometry
 * viewer's settings. Apply returns true whenever any of the three flags is set.
 */
using GeometryViewer;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Options
{
    public class ResetSettingsVM : BaseOptionsWidgetVM
    {
        public ICommand ResetLayoutCommand { get; private set; }
        public ICommand ResetSettingsCommand { get; private set; }
        public ICommand ClearCredentialsCommand { get; private set; }


        public ResetSettingsVM(IServicesProvider serviceProvider) : base(SIMULTAN.Lang.CM_OPT_CLEAR_SETTINGS_TITLE, serviceProvider)
        {
            this.ResetLayoutCommand = new LCommand(x =>
            {
                Settings.AppSettings.Instance.ResetLayout = true;
                // The layout command passes (false, true) to the viewer reset and the settings
                // command passes (true, false).
                this.ServiceProvider.GetService<IGeometryViewerService>().ResetSettings(false, true);
            });
            this.ClearCredentialsCommand = new LCommand(x =>
            {
                Settings.AppSettings.Instance.ClearCredentials = true;
            });
            this.ResetSettingsCommand = new LCommand(x =>
            {
                Settings.AppSettings.Instance.ResetSettings = true;
                this.ServiceProvider.GetService<IGeometryViewerService>().ResetSettings(true, false);
            });
        }


        public override bool Apply()
        {
            return Settings.AppSettings.Instance.ResetLayout || Settings.AppSettings.Instance.ClearCredentials || Settings.AppSettings.Instance.ResetSettings;
        }
    }
}
