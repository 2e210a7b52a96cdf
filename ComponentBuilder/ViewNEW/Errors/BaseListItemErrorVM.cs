/*
 * Holds a message and its error state for one list item.
 */
using SIMULTAN.UI;

namespace ComponentBuilder.ViewNEW.Errors
{
    public class BaseListItemErrorVM : ViewModelBase
    {
        public string Message { get; set; }

        public ListItemErrorState State { get; set; }
    }
}
