/*
 * Base for options pages with a title and services; a true ConformApply result cancels applying
 * all pages, and Apply is mandatory.
 */
using SIMULTAN.UI;
using SIMULTAN.UI.Services;

namespace ComponentBuilder.ViewNEW.Options
{
    public abstract class BaseOptionsWidgetVM : ServiceProviderVM
    {
        public string Title { get; private set; }

        public BaseOptionsWidgetVM(string title, IServicesProvider serviceProvider) : base(serviceProvider)
        {
            this.Title = title;
        }

        public virtual bool ConformApply() => false;
        public abstract bool Apply();
    }
}
