using System;
using System.ComponentModel;
using ParameterStructure.Components;
using SimSlot = ParameterStructure.Referencing.Slot;

namespace ParameterStructure.Referencing
{
    /// <summary>
    /// Represents the location of a reference
    /// </summary>
    public enum ReferenceLocation
    {
        /// <summary>
        /// Currently unknown location - reference is null
        /// </summary>
        UNKNOWN,

        /// <summary>
        /// Reference is within the same project
        /// </summary>
        SAME_PROJECT,

        /// <summary>
        /// Reference is within an external project
        /// </summary>
        OTHER_PROJECT
    }

    /// <summary>
    /// Represents the state of a reference
    /// </summary>
    public enum ReferenceState
    {
        //+----+--------+-----------+-----------+
        //| id | target | ref. Id   | ref. Guid |
        //+----+--------+-----------+-----------+
        //| 0  | t      | reference | reference |
        //| 1  | n      | -1        | empty     |
        //| 2  | n      | reference | ref.      |
        //| 3  | n      | -1        | reference |
        //| 4  | ~      | ~         | ~         |
        //+----+--------+-----------+-----------+

        /// <summary>
        /// Both references are set, valid and correct 
        /// </summary>
        EXISTS, //0 0

        /// <summary>
        /// Both ids are the unset value
        /// </summary>
        EMPTY, //1 0

        /// <summary>
        /// Localid points to nowhere 
        /// </summary>
        MISSING_LOCAL, //2 1

        /// <summary>
        /// Simulationid points to nowhere
        /// </summary>
        MISSING_GLOBAL, //2 0

        /// <summary>
        /// Target and ids do not match each other
        /// </summary>
        INCONSISTENT, //0/2/3 1/0 --- 4
    }

    /// <summary>
    /// Represents a Reference
    /// </summary>
    public abstract class BaseReference<ReferencedType,ReferencingType> : INotifyPropertyChanged
        where ReferencedType:class,IReference
        where ReferencingType:class,IReference
    {
        #region Properties
        protected ReferencedType reference;

        /// <summary>
        /// Local id of the referenced structure
        /// </summary>
        public long ReferenceLocalId
        {
            get;
            protected set;
        }

        /// <summary>
        /// Global id of the referenced structure
        /// </summary>
        public Guid ReferenceGlobalId
        {
            get;
            protected set;
        }

        /// <summary>
        /// Represents the location of a reference
        /// </summary>
        public ReferenceLocation Location
        {
            get;
            protected set;
        }

        /// <summary>
        /// The target structure of this reference
        /// </summary>
        public virtual ReferencedType Reference
        {
            // Derived classes may write this field directly, which skips the id updates and change
            // notification done by the setter.
            get => reference;
            internal set
            {
                reference = value;
                if (reference == null)
                {
                    ReferenceLocalId = -1;
                    ReferenceGlobalId = Guid.Empty;
                    Location = ReferenceLocation.UNKNOWN;
                }
                else
                {
                    ReferenceLocalId = reference.LocalID;
                    ReferenceGlobalId = reference.GlobalID;
                    // Equal global ids mean the target lives in the owner's project.
                    // ReferenceOwner must already be set before a non-null target is assigned.
                    Location = ReferenceOwner.GlobalID == this.ReferenceGlobalId ? ReferenceLocation.SAME_PROJECT : ReferenceLocation.OTHER_PROJECT;
                }
                RegisterPropertyChanged("Reference");
            }
        }

        private SimSlot referenceFunction = SimSlot.Invalid;
        /// <summary>
        /// Property to identify what this reference is used for
        /// </summary>
        public SimSlot ReferenceFunction
        {
            get => referenceFunction;
            set
            {
                // The event is raised only when the slot actually changes.
                if (referenceFunction != value)
                {
                    referenceFunction = value;
                    RegisterPropertyChanged("ReferenceFunction");
                }
            }
        }

        /// <summary>
        /// Indicates wether this reference is in a valid state or not
        /// </summary>
        [System.Obsolete("Potentially not needed!")]
        public ReferenceState State
        {
            get
            {
                if (reference != null)
                {
                    // This compares the stored ids with the target's current ids, so it reports
                    // INCONSISTENT once the target's ids change without the stored ids being
                    // updated.
                    if (reference.LocalID == ReferenceLocalId && reference.GlobalID == ReferenceGlobalId)
                        return ReferenceState.EXISTS;
                    else
                        return ReferenceState.INCONSISTENT;
                }
                else
                {
                    if (ReferenceLocalId == -1 && ReferenceGlobalId == Guid.Empty)
                        return ReferenceState.EMPTY;
                    else if (ReferenceLocalId != -1)
                        return ReferenceGlobalId == this.ReferenceOwner.GlobalID ? ReferenceState.MISSING_LOCAL : ReferenceState.MISSING_GLOBAL;
                    else
                        return ReferenceState.INCONSISTENT;
                }
            }
        }

        /// <summary>
        /// Contains the owner/creator of this reference
        /// </summary>
        public ReferencingType ReferenceOwner { get; }

        #endregion Properties

        #region Initialisation
        /// <summary>
        /// Create a new reference, valid values need to be set manually
        /// </summary>
        /// <param name="Owner">Structure referencing to this structure</param>
        public BaseReference(ReferencingType owner, SimSlot referenceFunction)
        {
            if (owner == null) throw new ArgumentNullException("owner");

            // This runs before ReferenceOwner is assigned. That only works because the target is
            // null here, so the owner's GlobalID is never read.
            this.Reference = null;
            this.ReferenceFunction = referenceFunction;
            ReferenceOwner = owner;
        }

        /// <summary>
        /// Create a new reference
        /// </summary>
        /// <param name="Owner">Structure referencing to this structure</param>
        /// <param name="reference">Target structure of this reference</param>
        public BaseReference(ReferencingType owner, ReferencedType reference, SimSlot referenceFunction)
        {
            if (owner == null) throw new ArgumentNullException("owner");

            // The owner is set before the target because the setter reads ReferenceOwner.GlobalID
            // to derive Location. Derived setters may also register the owner with the target.
            ReferenceOwner = owner;
            this.Reference = reference;
            this.ReferenceFunction = referenceFunction;
        }

        /// <summary>
        /// Clone reference
        /// </summary>
        /// <param name="original">Original reference</param>
        /// <param name="new_owner">Owner of the cloned reference</param>
        public BaseReference(BaseReference<ReferencedType, ReferencingType> original, ReferencingType new_owner)
        {
            if (original == null) throw new ArgumentNullException("original");
            if (new_owner == null) throw new ArgumentNullException("new_owner");

            ReferenceOwner = new_owner;
            this.Reference = original.Reference;
            // A new SimSlot is built from the original's base and extension instead of assigning
            // the original's slot value.
            this.ReferenceFunction = new SimSlot(original.ReferenceFunction.SlotBase, original.ReferenceFunction.SlotExtension);
        }

        /// <summary>
        /// Creates a new object (only used for references which aren't loaded yet)
        /// </summary>
        /// <param name="owner">Structure referencing to this structure</param>
        /// <param name="locationGuid">Global id of the referenced structure</param>
        /// <param name="referenceId">Local id of the referenced structure</param>
        internal BaseReference(ReferencingType owner, Guid locationGuid, long referenceId, SimSlot referenceFunction)
        {
            // Used for targets not loaded yet. Location is fixed to OTHER_PROJECT, and the ids are
            // kept until RestoreReference supplies a target. The field is written directly, so the
            // setter's reset to -1 or Empty never runs, and owner is not checked for null.
            this.Location = ReferenceLocation.OTHER_PROJECT;
            this.ReferenceGlobalId = locationGuid;
            this.ReferenceLocalId = referenceId;
            this.reference = null;
            this.ReferenceFunction = referenceFunction;
            ReferenceOwner = owner;
        }
        #endregion Initialisation

        #region Methods

        /// <summary>
        /// Restores a reference to another saved project
        /// </summary>
        /// <param name="Reference">Restored reference structure</param>
        /// <returns>False if restoring the reference didn't work, true otherwise</returns>
        public bool RestoreReference(ReferencedType reference)
        {
            if (reference == null) throw new ArgumentNullException("reference");

            bool success = true;
            // For another project the global id must match as well. For the same project only the
            // local id is compared. This early return leaves the current target and ids untouched.
            if (this.Location == ReferenceLocation.OTHER_PROJECT && this.ReferenceGlobalId != reference.GlobalID)
            {
                success = false;
                return false;
            }
            if (this.ReferenceLocalId == reference.LocalID)
            {
                this.Reference = reference;
            }
            else
            {
                // Clearing the target also resets the stored ids to the unset values, so the ids
                // that were looked for are lost.
                this.Reference = null;
                success = false;
            }

            return success;
        }
        #endregion Methods

        #region INotifyPropertyChanged Support
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RegisterPropertyChanged(string propName)
        {
            // A null property name raises no event.
            if (propName == null) return;
            if (PropertyChanged != null)
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        #endregion
    }
}
