/*
 * Options page titled "Notice" with nothing to apply: Apply changes no settings and always returns
 * false.
 */
using SIMULTAN.UI.Services;

namespace ComponentBuilder.ViewNEW.Options
{
    public class DevelopmentTermsNoticeWidgetVM : BaseOptionsWidgetVM
    {
        public DevelopmentTermsNoticeWidgetVM(IServicesProvider serviceProvider) : base("Notice", serviceProvider)
        {

        }

        public override bool Apply()
        {
            return false;
        }
    }
}
