/*
 * Base for dock widget view models that ask their view to focus a name field by setting a flag and
 * raising a change notification for it.
 */
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Services;

namespace ComponentBuilder.ViewNEW.ValueFields
{
    public abstract class BaseEditMultiValueVM : BaseDockWidgetVM
    {
        public BaseEditMultiValueVM(string name, IServicesProvider services) : base(name, services)
        {
        }

        public bool NameFocusRequested { get; set; }
        public void FocusName()
        {
            this.NameFocusRequested = true;
            NotifyPropertyChanged("NameFocusRequested");
        }

    }
}
