/*
 * Exercises the component tree through the static management helpers: adding, renaming and
 * removing sub-component slots, adding, copying and removing parameters, moving parameters and
 * components with bound calculations, copying subtrees, collecting reserved-name parameters and
 * matching structures. Each test builds its own factory and components with the ComponentTestData
 * helpers, so tests share no state apart from the two static users. Many checks listen to the
 * CollectionChanged events of a component's dictionaries or of the factory's ComponentRecord, so
 * the order and kind of those events are part of what is asserted.
 */
using System.Collections.Specialized;
using ParameterStructure.Algorithms.Component;
using ParameterStructure.Algorithms.ComponentFactory;
using ParameterStructure.Component;
using ParameterStructure.Mapping;
using ParameterStructure.Parameter;
using Xunit;
using static Tests.Components.ComponentTestData;
using ComponentType = ParameterStructure.Component.Component;
using ParameterType = ParameterStructure.Parameter.Parameter;

namespace Tests.Components
{
    public class ComponentStructureTests
    {
        [Fact]
        public void AddAndRemoveSubComponent_UpdatesTreeAndRaisesEvents()
        {
            var factory = NewFactory();
            var building = Root(factory, "Building");
            var wall = Root(factory, "Wall");
            var events = new List<(NotifyCollectionChangedAction, string, ComponentType)>();
            // Add and Replace events carry NewItems and Remove events carry only OldItems, so the
            // handler records whichever list is set, one entry per slot key and the component
            // stored under it.
            building.ContainedComponents.CollectionChanged += (s, e) =>
            {
                foreach (KeyValuePair<string, ComponentType> item in (System.Collections.IList)e.NewItems ?? e.OldItems)
                    events.Add((e.Action, item.Key, item.Value));
            };
            var rootChanges = new List<NotifyCollectionChangedAction>();
            // ComponentRecord holds the top-level components, so this shows when a component stops
            // being a root.
            factory.ComponentRecord.CollectionChanged += (s, e) => rootChanges.Add(e.Action);

            Assert.True(ComponentManagement.AddSubComponentSlot(building, "Wall_00", ComponentManagerType.Admin));
            Assert.True(ComponentManagement.AddSubComponent(building, "Wall_00", wall, ComponentManagerType.Admin));

            // Filling a slot is two steps: creating the slot adds the key with a null value, and
            // placing the component replaces that null, giving exactly these two events in this
            // order.
            Assert.Equal(new[] { (NotifyCollectionChangedAction.Add, "Wall_00", (ComponentType)null), (NotifyCollectionChangedAction.Replace, "Wall_00", wall) }, events);
            // The only record change is wall leaving the top level once it gets a parent; building
            // stays a root, so no second event is raised.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Remove }, rootChanges);
            Assert.Same(building, wall.Parent);
            Assert.Equal("Wall_00", wall.CurrentSlot);
            Assert.Same(factory, wall.Factory);
            // The child keeps its factory but is no longer listed as a root.
            Assert.DoesNotContain(wall, factory.ComponentRecord);
            // The Admin write stamps the last write time of the building's own access profile, so
            // it is later than the initial DateTime.MinValue.
            Assert.True(building.AccessLocal[ComponentManagerType.Admin].LastAccess_Write > DateTime.MinValue);

            // Renaming the slot moves the component
            Assert.True(ComponentManagement.RenameSubComponentSlot_Level0(building, "Wall_00", "Wall_01", ComponentManagerType.Admin));
            // The rename moves the component under the new key and updates its CurrentSlot, so
            // nothing stays behind under the old key.
            Assert.Equal("Wall_01", wall.CurrentSlot);
            Assert.False(building.ContainedComponents.ContainsKey("Wall_00"));

            // A component cannot be placed inside itself or into an occupied slot
            Assert.False(ComponentManagement.AddSubComponent(wall, "X", building, ComponentManagerType.Admin));
            // Wall_01 already holds wall, so a second component cannot be placed there.
            Assert.False(ComponentManagement.AddSubComponent(building, "Wall_01", Root(factory, "other"), ComponentManagerType.Admin));

            bool deleted = false;
            wall.IsBeingDeleted += s => deleted = true;
            events.Clear();
            // Removal raises one Remove event under the renamed key, clears the child's Parent and
            // fires IsBeingDeleted on it.
            Assert.True(ComponentManagement.RemoveSubComponent(building, wall, true, ComponentManagerType.Admin, false, true));
            Assert.Equal(new[] { (NotifyCollectionChangedAction.Remove, "Wall_01", wall) }, events);
            Assert.Null(wall.Parent);
            Assert.True(deleted);
        }

        [Fact]
        public void AddAndRemoveParameter_OwnsParameterAndUnbindsCalculations()
        {
            var factory = NewFactory();
            var component = Root(factory, "c");
            var added = new List<KeyValuePair<long, ParameterType>>();
            var removed = new List<KeyValuePair<long, ParameterType>>();
            // Add and Remove are handled separately so each list holds only its own kind of
            // change.
            component.ContainedParameters.CollectionChanged += (s, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add) added.AddRange(e.NewItems.Cast<KeyValuePair<long, ParameterType>>());
                if (e.Action == NotifyCollectionChangedAction.Remove) removed.AddRange(e.OldItems.Cast<KeyValuePair<long, ParameterType>>());
            };

            var a = new ParameterType("a", "m", 2.0, ParameterOperations.All);
            Assert.True(ComponentParameters.AddParameter(component, a, ComponentManagerType.Admin));
            // The event key is the parameter ID, and adding sets the parameter's owning component.
            Assert.Equal(a.ID, Assert.Single(added).Key);
            Assert.Same(component, a.Component);

            // A copy is a new parameter with the same values
            var copy = ComponentParameters.AddCopyOfParameter(component, a, ComponentManagerType.Admin);
            // The copy gets a new ID but keeps the value; since both now carry the name "a", the
            // original is flagged NAME_DUPLICATE.
            Assert.NotEqual(a.ID, copy.ID);
            Assert.Equal(2.0, copy.ValueCurrent);
            Assert.True(a.State.HasFlag(ParameterValidity.NAME_DUPLICATE));

            var calc = new Calculation("calc", "a * 2");
            // Binding the calculation input to a while the calculation sits in the same component
            // lets a find the calculation that reads it.
            component.ContainedCalculations.Add(calc);
            calc.InputParams["a"] = a;
            Assert.Same(calc, Assert.Single(a.GetReferencingCalculations()));

            // Removing a detaches it from the component, clears the input binding, flags the
            // calculation UnboundParameterError and lifts the duplicate flag from the copy, now
            // the only "a".
            Assert.True(ComponentParameters.RemoveParameter(component, a, ComponentManagerType.Admin));
            Assert.Same(a, Assert.Single(removed).Value);
            Assert.Null(a.Component);
            Assert.Null(calc.InputParams["a"]);
            Assert.True(calc.State.HasFlag(CalculationValidity.UnboundParameterError));
            Assert.False(copy.State.HasFlag(ParameterValidity.NAME_DUPLICATE));

            // Without write access nothing changes
            component.AccessLocal[ComponentManagerType.Guest].AccessTypeFlags = ComponentAccessType.Read;
            // Guest holds only Read here, and adding and removing both need write access, so both
            // calls return false and only the copy remains.
            Assert.False(ComponentParameters.AddParameter(component, new ParameterType("b", "m", 0, ParameterOperations.All), ComponentManagerType.Guest));
            Assert.False(ComponentParameters.RemoveParameter(component, copy, ComponentManagerType.Guest));
            Assert.Single(component.ContainedParameters);
        }

        [Fact]
        public void MovingInsideTheCalculationsSubtree_KeepsTheBinding_MovingOutUnbinds()
        {
            // P holds children A and B; the calculation lives in P and reads x from A, so x starts
            // inside P's subtree.
            var factory = NewFactory();
            var p = Root(factory, "P");
            var a = Child(factory, p, "A_00", "A");
            var b = Child(factory, p, "B_00", "B");
            var x = Param(a, "x", 1.0);
            var calc = new Calculation("calc", "x");
            p.ContainedCalculations.Add(calc);
            calc.InputParams["x"] = x;

            // x moves into B, then B moves into A; x is still below P, so the binding survives.
            Assert.True(ComponentFactoryManagementParameters.MoveParameter(factory, x, b));
            Assert.True(ComponentFactoryManagement.MoveComponent(factory, b, a, Admin));
            Assert.Same(x, calc.InputParams["x"]);
            // Making A a root (null parent) takes x out of P's subtree, so the input is cleared.
            Assert.True(ComponentFactoryManagement.MoveComponent(factory, a, null, Admin));
            Assert.Null(calc.InputParams["x"]);
        }

        [Fact]
        public void Parameter_StateFollowsValueLimitsAndName()
        {
            // Starts at 5 within the range 0 to 10, so the state is Valid.
            var p = new ParameterType("p", "m", 5.0, 0.0, 10.0, ParameterOperations.All);
            var changes = new List<string>();
            p.PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            Assert.Equal(ParameterValidity.Valid, p.State);
            // 10.5 exceeds the maximum of 10; raising the maximum to 11 makes the same value valid
            // again.
            p.ValueCurrent = 10.5;
            Assert.Equal(ParameterValidity.VALUE_OUTOFRANGE, p.State);
            p.ValueMax = 11.0;
            Assert.Equal(ParameterValidity.Valid, p.State);
            p.ValueCurrent = double.NaN;
            Assert.Equal(ParameterValidity.VALUE_NAN, p.State);
            // The empty name is checked with HasFlag because the NaN flag may still be set
            // alongside it.
            p.Name = "";
            Assert.True(p.State.HasFlag(ParameterValidity.PARAM_STRUCT_EMPTY));
            // State changes are announced through PropertyChanged.
            Assert.Contains(nameof(ParameterType.State), changes);
        }

        [Fact]
        public void CopyComponent_CopiesSubtreeWithRebasedBindings()
        {
            var factory = NewFactory();
            var source = Root(factory, "source");
            // source holds part with x = 3 and y = 0; the calculation in source reads x and writes
            // its result into y under the key out01.
            var child = Child(factory, source, "Part_00", "part");
            var x = Param(child, "x", 3.0);
            var y = Param(source, "y", 0.0);
            var calc = new Calculation("calc", "x + 1");
            source.ContainedCalculations.Add(calc);
            calc.InputParams["x"] = x;
            calc.ReturnParams.Add("out01", y);

            var copy = ComponentFactoryManagement.CopyComponent(factory, source, null, null, false);

            // The copy is a new root with its own ID and a new child object in the same slot name.
            Assert.Contains(copy, factory.ComponentRecord);
            Assert.NotEqual(source.ID, copy.ID);
            var childCopy = copy.ContainedComponents["Part_00"];
            Assert.NotSame(child, childCopy);
            var calcCopy = Assert.Single(copy.ContainedCalculations);
            // Both bindings of the copied calculation point to the copied parameters, not to x and
            // y of the source.
            Assert.Same(childCopy.ContainedParameters.Values.Single(), calcCopy.InputParams["x"]);
            Assert.Same(copy.ContainedParameters.Values.Single(), calcCopy.ReturnParams["out01"]);

            // Computing x + 1 with x = 3 writes 4 into the copy's y, while the source's y stays 0.
            Assert.True(calcCopy.Calculate(null, null));
            Assert.Equal(4.0, copy.ContainedParameters.Values.Single().ValueCurrent);
            Assert.Equal(0.0, y.ValueCurrent);
        }

        [Fact]
        public void ImportantParameters_AreThoseWithAReservedName_WithTheirParentChains()
        {
            var factory = NewFactory();
            var building = Root(factory, "Building");
            var room = Child(factory, building, "Room_00", "Room");
            // Only the reserved name RP_AREA counts; the parameter named "area" is ignored.
            var area = Param(room, "RP_AREA", 20.0);
            Param(room, "area", 20.0);

            ComponentFactoryManagementParameters.GetImportantParameters(factory, out var parameters, out var parents, out var visualizations);

            Assert.Same(area, Assert.Single(parameters));
            // One parent chain per found parameter, ordered from the root down: building, then
            // room.
            Assert.Equal(new[] { building, room }, Assert.Single(parents));
            Assert.Equal("Area", Assert.Single(visualizations).Definition);
        }

        [Fact]
        public void StructureMatch_FindsTheSubtreesWithTheSameSlots_InAnyOrder_AtTheSameDepth()
        {
            var factory = NewFactory();
            // Builds a root with one room per array; each part gets the slot name of its entry
            // plus "_0" and its index, so ("Wall", "Window") gives Wall_00 and Window_01.
            ComponentType Building(string name, params string[][] rooms)
            {
                var building = Root(factory, name);
                for (int i = 0; i < rooms.Length; i++)
                {
                    var room = Child(factory, building, "Room_0" + i, name + " room " + i);
                    for (int j = 0; j < rooms[i].Length; j++)
                        Child(factory, room, rooms[i][j] + "_0" + j, "part");
                }
                return building;
            }
            // A's first room holds Wall_00 and Window_01 and B's holds Window_00 and Wall_01; C's
            // rooms hold two walls or one window, and A's second room only one wall, so only the
            // first rooms of A and B fit the pattern.
            var a = Building("A", new[] { "Wall", "Window" }, new[] { "Wall" });
            var b = Building("B", new[] { "Window", "Wall" });
            var c = Building("C", new[] { "Wall", "Wall" }, new[] { "Window" });

            // pattern: A's first room with one level below it; the rooms are at level 1 of the candidate trees
            var pattern = StructureNode.CreateFromFlattened(a.ContainedComponents["Room_00"], 0, 1, null, "tool");
            // The candidates are flattened two levels deep so that the rooms sit at level 1 and
            // their parts at level 2, matching the pattern's room and its one level below.
            var candidates = new[] { a, b, c }.Select(x => StructureNode.CreateFromFlattened(x, 0, 2, null, "tool")).ToList();
            var found = StructureNode.FindStructureMatchFor(pattern, candidates);

            // Matches are compared by local ID, in the order the candidates were given.
            Assert.Equal(new[] { a.ContainedComponents["Room_00"].ID.LocalId, b.ContainedComponents["Room_00"].ID.LocalId },
                found.Select(x => x.IDAsLong));
            // A null component gives no node rather than throwing.
            Assert.Null(StructureNode.CreateFromFlattened(null, 0, 1, null, "tool"));
        }
    }
}
