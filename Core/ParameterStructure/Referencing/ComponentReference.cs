using System;
using System.Collections.Generic;
using ParameterStructure.Components;
using SimSlot = ParameterStructure.Referencing.Slot;
using SimComponent = ParameterStructure.Component.Component;
using System.ComponentModel;

namespace ParameterStructure.Referencing
{
    public class ComponentReference : BaseReference<SimComponent, IReference>
    {
        #region Properties
        /// <summary>
        /// The target structure of this reference
        /// </summary>
        public override SimComponent Reference
        {
            get => reference;
            internal set
            {
                // Acting only on a real change keeps a reassignment of the same target from adding
                // the owner to ReferencedBy twice or attaching the handlers twice.
                if (this.reference != value)
                {
                    // The old target is detached first, so its Id and deletion events no longer
                    // update this reference.
                    if (this.reference != null)
                    {
                        // Only owners that are SimComponents are recorded in the target's
                        // ReferencedBy.
                        if (this.ReferenceOwner is SimComponent) this.reference.ReferencedBy.Remove((SimComponent)this.ReferenceOwner);
                        this.reference.PropertyChanged -= Reference_PropertyChanged;
                        this.reference.IsBeingDeleted -= Reference_IsBeingDeleted;
                    }

                    this.reference = value;
                    if (reference != null)
                    {
                        if (this.ReferenceOwner is SimComponent) this.reference.ReferencedBy.Add((SimComponent)this.ReferenceOwner);
                        this.reference.PropertyChanged += Reference_PropertyChanged;
                        this.reference.IsBeingDeleted += Reference_IsBeingDeleted;
                        ReferenceLocalId = reference.LocalID;
                        ReferenceGlobalId = reference.GlobalID;
                        Location = ReferenceOwner.GlobalID == this.ReferenceGlobalId ? ReferenceLocation.SAME_PROJECT : ReferenceLocation.OTHER_PROJECT;
                    }
                    else
                    {
                        ReferenceLocalId = -1;
                        ReferenceGlobalId = Guid.Empty;
                        Location = ReferenceLocation.UNKNOWN;
                    }
                    RegisterPropertyChanged("Reference");
                }
            }
        }

        #endregion Properties

        #region Initialisation
        /// <summary>
        /// Create a new reference, valid values need to be set manually
        /// </summary>
        /// <param name="Owner">Structure referencing to this structure</param>
        public ComponentReference(IReference owner, SimSlot referenceFunction) : base(owner, referenceFunction) { }

        /// <summary>
        /// Create a new reference
        /// </summary>
        /// <param name="Owner">Structure referencing to this structure</param>
        /// <param name="reference">Target structure of this reference</param>
        public ComponentReference(IReference owner, SimComponent reference, SimSlot referenceFunction) : base(owner, reference, referenceFunction) { }

        /// <summary>
        /// Clone reference
        /// </summary>
        /// <param name="original">Original reference</param>
        /// <param name="new_owner">Owner of the cloned reference</param>
        public ComponentReference(ComponentReference original, IReference new_owner) : base(original, new_owner) { }

        /// <summary>
        /// Create a reference to a structure that is not loaded (e.g. in another project); the ids are kept until
        /// <see cref="BaseReference{ReferencedType, ReferencingType}.RestoreReference"/> supplies the target
        /// </summary>
        /// <param name="owner">Structure referencing to this structure</param>
        /// <param name="locationGuid">Global id of the referenced structure</param>
        /// <param name="referenceId">Local id of the referenced structure</param>
        internal ComponentReference(IReference owner, Guid locationGuid, long referenceId, SimSlot referenceFunction)
            : base(owner, locationGuid, referenceId, referenceFunction) { }

        #endregion Initialisation

        #region IsBeingDeleted
        private void Reference_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A change of the target's ids is copied into the stored ids and Location, so State
            // keeps reporting EXISTS.
            if (e.PropertyName == "Id")
            {
                this.ReferenceLocalId = this.reference.LocalID;
                this.ReferenceGlobalId = this.reference.GlobalID;
                this.Location = ReferenceOwner.GlobalID == this.ReferenceGlobalId ? ReferenceLocation.SAME_PROJECT : ReferenceLocation.OTHER_PROJECT;
            }
        }

        private void Reference_IsBeingDeleted(object sender)
        {
            // The field is cleared directly rather than through the setter. The stored ids keep
            // the deleted target's values, no "Reference" change is raised, and ReferencedBy is
            // left as it was.
            if (reference != null) reference.PropertyChanged -= Reference_PropertyChanged;
            this.reference = null;
        }
        #endregion
    }
}
