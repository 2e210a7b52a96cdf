/*
 * Carries the resource view model that a list should scroll to and focus.
 */
using ComponentBuilder.ViewNEW.ProjectExplorer.ResourceVM;
using System;

namespace ComponentBuilder.ViewNEW.ProjectExplorer
{
    public class BringResourceInViewEventArgs : EventArgs
    {
        public BaseResourceVM Resource { get; set; }
    }
}
