/*
 * Checks the undo manager against small undo items. Registering runs an item and makes it
 * undoable. Undo and Redo move steps back and forth, and a new registration drops whatever could
 * be redone. UnRegister and ClearRedo drop steps without calling them. A group runs its children
 * in order and undoes them in reverse. LoggingItem writes each call it receives into a shared
 * list, so the order of calls can be compared as strings.
 */
using System.Collections.Generic;
using SIMULTAN.Util.UndoRedo;
using Xunit;

namespace Tests.Util
{
    public class UndoRedoTests
    {
        private class Target
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// Does nothing except append "exec", "undo" or "redo" plus its id to the list it was
        /// given, so several items sharing one list record the exact order of calls.
        /// </summary>
        private class LoggingItem : IUndoItem
        {
            private readonly string id;
            private readonly List<string> log;
            public LoggingItem(string id, List<string> log) { this.id = id; this.log = log; }
            public UndoExecutionResult Execute() { log.Add("exec " + id); return UndoExecutionResult.Success; }
            public void Undo() { log.Add("undo " + id); }
            public void Redo() { log.Add("redo " + id); }
        }

        [Fact]
        public void Register_ExecutesAndUndoRedoWalkTheStacks()
        {
            var target = new Target { Name = "a" };
            var manager = new UndoRedoManager();

            // Register runs the item at once, so Name is already "b" after this line and "c" after
            // the next one, with no separate execute call.
            manager.Register(new PropertyUndoItem(target, nameof(Target.Name), "b"));
            manager.Register(new PropertyUndoItem(target, nameof(Target.Name), "c"));
            Assert.Equal("c", target.Name);

            manager.Undo();
            Assert.Equal("b", target.Name);
            manager.Undo();
            Assert.Equal("a", target.Name);
            Assert.False(manager.CanUndo);
            manager.Undo(); // nothing left: no change
            Assert.Equal("a", target.Name);

            // Redo brings back only the most recently undone step, which is "b", and leaves the
            // "c" step still redoable.
            manager.Redo();
            Assert.Equal("b", target.Name);
            Assert.True(manager.CanRedo);

            // A new step discards the steps that could be redone
            manager.Register(new PropertyUndoItem(target, nameof(Target.Name), "d"));
            // Tracing it: Name becomes "d", two Undo calls give "b" and then "a", and the
            // discarded "c" step can no longer be reached.
            Assert.False(manager.CanRedo);
            manager.Undo();
            manager.Undo();
            Assert.Equal("a", target.Name);
        }

        [Fact]
        public void UnRegisterAndClearRedo_ForgetStepsWithoutRunningThem()
        {
            var log = new List<string>();
            var manager = new UndoRedoManager();
            var first = new LoggingItem("1", log);
            var second = new LoggingItem("2", log);
            manager.Register(first);
            manager.Register(second);

            // The first call returns true because the item was registered; the second returns
            // false because it already is not.
            Assert.True(manager.UnRegister(second));
            Assert.False(manager.UnRegister(second));
            manager.Undo();
            // "undo 2" is missing, so unregistering removed the step without undoing it, and Undo
            // went straight to item 1.
            Assert.Equal(new[] { "exec 1", "exec 2", "undo 1" }, log);
            Assert.False(manager.CanUndo);

            manager.ClearRedo();
            Assert.False(manager.CanRedo);
        }

        [Fact]
        public void GroupUndoItem_ExecutesInOrderAndUndoesInReverse()
        {
            var log = new List<string>();
            var group = new GroupUndoItem(new IUndoItem[] { new LoggingItem("1", log), new LoggingItem("2", log) });
            // Items stays editable after construction, so this third child joins the execution
            // order after the two passed in.
            group.Items.Add(new LoggingItem("3", log));
            var manager = new UndoRedoManager();

            Assert.Equal(UndoExecutionResult.Success, manager.Register(group));
            manager.Undo();
            manager.Redo();

            Assert.Equal(new[] { "exec 1", "exec 2", "exec 3", "undo 3", "undo 2", "undo 1", "redo 1", "redo 2", "redo 3" }, log);
            // An empty group reports Default rather than Success.
            Assert.Equal(UndoExecutionResult.Default, new GroupUndoItem().Execute());
        }

        [Fact]
        public void CollectionUndoItems_InAGroup_RestoreTheListInPlace()
        {
            var list = new List<string> { "a", "b", "c", "d" };
            var group = new GroupUndoItem();
            // The removes are executed one after the other, so each one sees the list left by the one before
            group.Items.Add(CollectionUndoItem.Remove(list, "b"));
            group.Items.Add(CollectionUndoItem.Remove(list, "c"));
            // Tracing execution: a,b,c,d becomes a,c,d, then a,d, then a,x,d after inserting at
            // index 1, then a,x,d,e. Undo runs in reverse and gives a,x,d, then a,d, then a,c,d,
            // then a,b,c,d, which matches the check below.
            group.Items.Add(CollectionUndoItem.Insert(list, "x", 1));
            group.Items.Add(CollectionUndoItem.Add(list, "e"));
            var manager = new UndoRedoManager();

            manager.Register(group);
            Assert.Equal(new[] { "a", "x", "d", "e" }, list);

            manager.Undo();
            Assert.Equal(new[] { "a", "b", "c", "d" }, list);

            manager.Redo();
            Assert.Equal(new[] { "a", "x", "d", "e" }, list);
        }
    }
}
