/*
 * Tests links between components: references held in named slots, how they behave when the target
 * moves, is deleted or is removed from its slot, parameters that take their value through a
 * reference, per-role access profiles with their change events and order checks on access times,
 * and references into another project that must survive saving and reopening a zip project. The
 * Reference helper creates and fills a slot and returns the resulting ComponentReference, which
 * the tests then follow through the other operations.
 */
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Algorithms.ComponentFactory;
using ParameterStructure.Component;
using ParameterStructure.Parameter;
using ParameterStructure.Referencing;
using SIMULTAN.Project.ProjectLoaders;
using Tests.Project;
using Xunit;
using static Tests.Components.ComponentTestData;
using ComponentType = ParameterStructure.Component.Component;

namespace Tests.Components
{
    public class ReferenceAndAccessTests
    {
        private static ComponentReference Reference(ComponentType owner, ComponentType target, string slot)
        {
            Assert.True(ComponentManagement.AddReferencedComponentSlot(owner, new Slot(slot), ComponentManagerType.Admin));
            Assert.True(ComponentManagement.AddReferencedComponent(owner, new Slot(slot), target, ComponentManagerType.Admin));
            // Single throws unless exactly one reference has this full slot name, so each call
            // needs a new slot.
            return owner.ReferencedComponents.Single(x => x.ReferenceFunction.SlotFull == slot);
        }

        [Fact]
        public void Reference_IsKeptWhenTargetMoves_AndBrokenWhenTargetIsDeleted()
        {
            var factory = NewFactory();
            var owner = Root(factory, "owner");
            var target = Root(factory, "target");
            var newParent = Root(factory, "parent");
            var reference = Reference(owner, target, "Material_00");

            // The link is recorded on both sides: the reference points at the target and the
            // target lists its owner.
            Assert.Same(target, reference.Reference);
            Assert.Contains(owner, target.ReferencedBy);
            Assert.Equal(ReferenceLocation.SAME_PROJECT, reference.Location);

            // The reference is held by component, not by position in the tree, so moving the
            // target leaves it bound.
            Assert.True(ComponentFactoryManagement.MoveComponent(factory, target, newParent, Admin));
            Assert.Same(newParent, target.Parent);
            Assert.Same(target, reference.Reference);

            long targetId = target.ID.LocalId;
            // Deleting the target clears the link but keeps the reference entry and the target's
            // local ID, and removes the target from its new parent.
            Assert.True(ComponentFactoryManagement.RemoveComponent(factory, target, true, true));

            Assert.Null(reference.Reference);
            Assert.Equal(targetId, reference.ReferenceLocalId);
            Assert.Contains(reference, owner.ReferencedComponents);
            Assert.Empty(newParent.ContainedComponents);
        }

        [Fact]
        public void RemovingAReference_KeepsOrRemovesTheSlot()
        {
            var factory = NewFactory();
            var owner = Root(factory, "owner");
            var target = Root(factory, "target");
            var reference = Reference(owner, target, "Material_00");
            Reference(owner, target, "Material_01");

            // The two-part slot names the same slot as Material_00; with false only the link is
            // cleared, so both references stay and the target's owner remains listed once through
            // Material_01.
            Assert.True(ComponentManagement.RemoveReferencedComponent_Level0(owner, new Slot("Material", "0"), false, ComponentManagerType.Admin));
            Assert.Null(reference.Reference);
            Assert.Equal(2, owner.ReferencedComponents.Count);
            Assert.Single(target.ReferencedBy);

            // Removing by target with true drops the still bound Material_01 together with its
            // slot, leaving the empty Material_00 and no back-link.
            Assert.True(ComponentManagement.RemoveReferencedComponent_Level0(owner, target, true, ComponentManagerType.Admin));
            Assert.Single(owner.ReferencedComponents);
            Assert.Empty(target.ReferencedBy);
        }

        [Fact]
        public void ParameterFromReference_TakesValueOfReferencedParameter()
        {
            var factory = NewFactory();
            var owner = Root(factory, "owner");
            var target = Root(factory, "target");
            var source = Param(target, "U", 0.5);
            var linked = Param(owner, "U", 0.0);
            // With no referenced component yet, the parameter cannot find its source and is
            // flagged REF_NOT_FOUND.
            linked.Propagation = InfoFlow.FromReference;
            Assert.True(linked.State.HasFlag(ParameterValidity.REF_NOT_FOUND));

            // Once the reference exists, the value 0.5 is taken from the same-named parameter of
            // the target, and later changes of the source follow.
            Reference(owner, target, "Layer_00");
            Assert.Equal(0.5, linked.ValueCurrent);
            Assert.Equal(ParameterValidity.Valid, linked.State);

            source.ValueCurrent = 0.25;
            Assert.Equal(0.25, linked.ValueCurrent);

            // A parameter that does not take its value from the reference hides the referenced one
            var hiding = Param(target, "h", 1.0);
            var hidden = Param(owner, "h", 2.0);
            Assert.True(hidden.State.HasFlag(ParameterValidity.NAME_DUPLICATE));
        }

        [Fact]
        public void AccessProfile_GrantsRightsPerRole()
        {
            var factory = NewFactory();
            var component = Root(factory, "c");
            var child = Child(factory, component, "Part_00", "child");

            // Default profile of a new root: Admin may read, write and release, Guest may only
            // read, and a null user gets nothing.
            Assert.True(component.HasAccess(Admin, ComponentAccessType.Read | ComponentAccessType.Write | ComponentAccessType.Release));
            Assert.True(component.HasAccess(Guest, ComponentAccessType.Read));
            Assert.False(component.HasAccess(Guest, ComponentAccessType.Write));
            Assert.False(component.HasAccess(null, ComponentAccessType.Read));
            Assert.False(ComponentManagement.AddSubComponentSlot(component, "X", ComponentManagerType.Guest));

            int accessChanged = 0;
            var properties = new List<string>();
            component.AccessChanged += (s, e) => accessChanged++;
            component.PropertyChanged += (s, e) => properties.Add(e.PropertyName);
            // A flag change on one role raises AccessChanged once and PropertyChanged for
            // AccessLocal.
            component.AccessLocal[ComponentManagerType.Guest].AccessTypeFlags |= ComponentAccessType.Write;
            Assert.True(component.HasAccess(Guest, ComponentAccessType.Write));
            Assert.Equal(1, accessChanged);
            Assert.Contains(nameof(ComponentType.AccessLocal), properties);

            // The subtree check needs the right on every component below
            Assert.False(ComponentManagement.HasAccessOnSubtree(component, Guest, ComponentAccessType.Write));
            child.AccessLocal = new ComponentAccessProfile(component.AccessLocal);
            Assert.True(ComponentManagement.HasAccessOnSubtree(component, Guest, ComponentAccessType.Write));

            // Binary components can always be read
            component.AccessLocal[ComponentManagerType.Guest].AccessTypeFlags = ComponentAccessType.None;
            // With no flags Guest cannot read, but Binary visibility grants read anyway.
            Assert.False(component.HasAccess(Guest, ComponentAccessType.Read));
            component.Visibility = ComponentVisibility.Binary;
            Assert.True(component.HasAccess(Guest, ComponentAccessType.Read));
        }

        [Fact]
        public void AccessProfile_ReportsAccessesOutOfOrder()
        {
            var profile = new ComponentAccessProfile();
            var t0 = new DateTime(2020, 1, 1);
            // An empty profile has no access times and so no broken order.
            Assert.Equal(ComponentValidity.Valid, profile.ProfileState);

            // Write on day 0, supervise on day 1 and release on day 2 keep the order write,
            // supervise, release, so the profile is still valid.
            profile[ComponentManagerType.Architecture].LastAccess_Write = t0;
            profile[ComponentManagerType.Admin].LastAccess_Supervize = t0.AddDays(1);
            profile[ComponentManagerType.Admin].LastAccess_Release = t0.AddDays(2);
            Assert.Equal(ComponentValidity.Valid, profile.ProfileState);

            // The Moderator's supervise on day 3 follows the release on day 2, so the latest
            // supervise across roles counts.
            profile[ComponentManagerType.Moderator].LastAccess_Supervize = t0.AddDays(3);
            Assert.Equal(ComponentValidity.SuperviseAfterRelease, profile.ProfileState);

            // The write on day 4 now follows both; the reported state is write after release.
            profile[ComponentManagerType.Architecture].LastAccess_Write = t0.AddDays(4);
            Assert.Equal(ComponentValidity.WriteAfterRelease, profile.ProfileState);

            // Moving the release to day 5 restores its place, leaving the write on day 4 after the
            // supervise on day 3.
            profile[ComponentManagerType.Admin].LastAccess_Release = t0.AddDays(5);
            Assert.Equal(ComponentValidity.WriteAfterSupervise, profile.ProfileState);
        }

        [Fact]
        public void ReferenceIntoAnotherProject_KeepsTheTargetIds_ThroughSaveAndLoad()
        {
            // Disposing the test data removes the project files after the test.
            using (var t = new ProjectTestData())
            {
                var io = new ZipProjectIO(null);
                var (project, data) = t.Open(io);
                var room = Root(data.ComponentAndNetworkManager, "Room");

                // a component of another project with the same local id as the room: the loaded reference must not bind to the room
                var otherFactory = NewFactory();
                ComponentType foreign;
                // Creates components in the other factory until the local ID reaches the room's;
                // the following assert fails if the loop went past it.
                do foreign = otherFactory.CreateEmptyComponent(true, true, null);
                while (foreign.ID.LocalId < room.ID.LocalId);
                Assert.Equal(room.ID.LocalId, foreign.ID.LocalId);
                // The reference is added straight to the collection, without the slot helpers.
                room.ReferencedComponents.Add(new ComponentReference(room, foreign, new Slot("Wall_01")));

                // Each pass saves, closes and reopens the project, so the kept IDs must be written
                // again by a save of loaded data.
                for (int i = 0; i < 2; i++) // the kept ids survive a second save as well
                {
                    io.Save(project, false);
                    ProjectTestData.Close(io, project);
                    (project, data) = t.Open(io);
                }

                var reference = Assert.Single(data.ComponentAndNetworkManager.ComponentRecord.Single(x => x.Name == "Room").ReferencedComponents);
                // Despite the equal local ID the loaded reference stays unbound, and keeps the
                // foreign global and local IDs and the OTHER_PROJECT location.
                Assert.Null(reference.Reference);
                Assert.Equal((foreign.ID.GlobalId, foreign.ID.LocalId, ReferenceLocation.OTHER_PROJECT),
                    (reference.ReferenceGlobalId, reference.ReferenceLocalId, reference.Location));
                // Handing over the foreign component binds the reference again.
                Assert.True(reference.RestoreReference(foreign));
                Assert.Same(foreign, reference.Reference);

                ProjectTestData.Close(io, project);
            }
        }
    }
}
