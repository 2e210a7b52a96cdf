/*
 * Abstract base for the entries of BaseDeleteDialogVM.Problems; each subclass implements Solve.
 */
using SIMULTAN.UI;

namespace ComponentBuilder.ViewNEW.Components.DeleteDialog
{
    public abstract class BaseProblemVM : ViewModelBase
    {
        public abstract void Solve();
    }
}
