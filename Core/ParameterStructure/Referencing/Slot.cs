using ParameterStructure.Component;
using System;

namespace ParameterStructure.Referencing
{
    /// <summary>
    /// A slot: the place of a component or of a reference inside a parent component, given by a base ("Wall") and an
    /// optional extension ("2"). The full form joins both with "_0" ("Wall_02").
    /// </summary>
    public struct Slot : IEquatable<Slot>
    {
        /// <summary>
        /// The slot of nothing (base and extension empty)
        /// </summary>
        public static readonly Slot Invalid = new Slot(string.Empty, string.Empty);

        private readonly string slotBase;
        private readonly string slotExtension;

        /// <summary>
        /// The base of the slot
        /// </summary>
        public string SlotBase { get { return this.slotBase ?? string.Empty; } }

        /// <summary>
        /// The extension of the slot; empty when the slot has none
        /// </summary>
        public string SlotExtension { get { return this.slotExtension ?? string.Empty; } }

        /// <summary>
        /// Base and extension joined with "_0"; the base alone when there is no extension
        /// </summary>
        public string SlotFull { get { return ComponentUtils.CombineSlot(this.SlotBase, this.SlotExtension); } }

        /// <summary>
        /// Creates a slot from base and extension
        /// </summary>
        /// <param name="slotBase">The base</param>
        /// <param name="slotExtension">The extension (may be empty)</param>
        public Slot(string slotBase, string slotExtension)
        {
            this.slotBase = slotBase ?? string.Empty;
            this.slotExtension = slotExtension ?? string.Empty;
        }

        /// <summary>
        /// Creates a slot from its full form, e.g. "Wall_02"
        /// </summary>
        /// <param name="slotFull">The full slot</param>
        public Slot(string slotFull)
        {
            var (slotBase, extension, _) = ComponentUtils.SplitExtensionSlot(slotFull);
            this.slotBase = slotBase;
            this.slotExtension = extension;
        }

        /// <inheritdoc/>
        public bool Equals(Slot other)
        {
            return this.SlotBase == other.SlotBase && this.SlotExtension == other.SlotExtension;
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return obj is Slot other && this.Equals(other);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            return this.SlotBase.GetHashCode() ^ (31 * this.SlotExtension.GetHashCode());
        }

        /// <summary>
        /// Compares two slots
        /// </summary>
        public static bool operator ==(Slot lhs, Slot rhs)
        {
            return lhs.Equals(rhs);
        }

        /// <summary>
        /// Compares two slots
        /// </summary>
        public static bool operator !=(Slot lhs, Slot rhs)
        {
            return !lhs.Equals(rhs);
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return this.SlotFull;
        }
    }
}
