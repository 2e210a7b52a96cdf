/*
 * Wraps one update-server branch name for display in the branch list.
 */
using System;

namespace ComponentBuilder.ViewNEW.Options.Environment
{
    public class UpdateBranchVM
    {
        public string Branch { get; }

        public UpdateBranchVM(string branch)
        {
            Branch = branch;
        }
    }
}
