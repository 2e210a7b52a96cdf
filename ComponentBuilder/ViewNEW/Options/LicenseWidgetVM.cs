/*
 * Options page with the localized license title and nothing to apply; Apply always returns false.
 */
using SIMULTAN;
using SIMULTAN.UI.Services;

namespace ComponentBuilder.ViewNEW.Options
{
    public class LicenseWidgetVM : BaseOptionsWidgetVM
    {
        public LicenseWidgetVM(IServicesProvider serviceProvider) : base(Lang.CM_OPT_LICENSE_TITLE, serviceProvider)
        {
        }

        public override bool Apply()
        {
            return false;
        }
    }
}
