/*
 * Tests UI infrastructure: ServicesProvider lookup by registered type with a fallback to its
 * parent, focus and active state of a dock widget, and how PropertyEntry builds sorted,
 * change-aware entries for the objects of a PropertyItemsGroup. The nested types are small
 * subjects: a service interface with a class, a concrete widget, a class whose properties carry
 * sort keys or a display name, and a counter that raises PropertyChanged.
 */
using SIMULTAN.UI.Controls;
using SIMULTAN.UI.Controls.PropertyEditor;
using SIMULTAN.UI.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;

namespace Tests.UI
{
    public class ServicesAndSortingTests
    {
        private interface IGreeting { string Text { get; } }
        private class Greeting : IGreeting { public string Text { get; set; } }

        private class Widget : BaseDockWidgetVM
        {
            public Widget(bool showProperties, IServicesProvider services) : base("widget", showProperties, services) { }
        }

        private class Sorted
        {
            /// <summary>
            /// Keys compare in the order they are given; Zeta and Beta tie on (A, B) and so sort by
            /// name, both ahead of Alpha with (B, A).
            /// </summary>
            [LogicalSortKey("B", "A")] public string Alpha { get; set; }
            [LogicalSortKey("A", "B")] public string Zeta { get; set; }
            [LogicalSortKey("A", "B")] public string Beta { get; set; }
            /// <summary>
            /// Without a sort key this property comes after all keyed ones, and it is shown under
            /// its DisplayName.
            /// </summary>
            [DisplayName("delta")] public string Delta { get; set; }
        }

        private class Counter : INotifyPropertyChanged
        {
            private int count;
            public int Count { get => count; set { count = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count))); } }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        [Fact]
        public void ServicesProvider_FindsServicesByRegisteredTypeAndAsksParent()
        {
            var parent = new ServicesProvider();
            var greeting = new Greeting { Text = "parent" };
            parent.AddService<IGreeting>(greeting);

            var child = new ServicesProvider(parent);
            Assert.Same(greeting, child.GetService<IGreeting>());
            Assert.Same(greeting, ((IServiceProvider)child).GetService(typeof(IGreeting)));
            // Lookup goes by the type given to AddService, not by the runtime type of the
            // instance.
            Assert.Null(child.GetService<Greeting>()); // registered as the interface only

            var own = new Greeting { Text = "child" };
            // The child's own registration shadows the parent's, while the parent keeps returning
            // its own.
            child.AddService<IGreeting>(own);
            Assert.Same(own, child.GetService<IGreeting>());
            Assert.Same(greeting, parent.GetService<IGreeting>());

            Assert.Null(new ServicesProvider().GetService<IGreeting>());
            // A null service is rejected when it is added.
            Assert.Throws<ArgumentNullException>(() => child.AddService<IGreeting>(null));
        }

        [Fact]
        public void DockWidget_FocusingIsAlwaysRaised_AndLosingActiveContentClearsFocus()
        {
            var widget = new Widget(false, new ServicesProvider());
            widget.OpenCommand.Execute(null); // at start, before anything listens
            int raised = 0;
            // Counts only IsFocused notifications that arrive while the value is true, that is,
            // gaining focus.
            widget.PropertyChanged += (s, e) => raised += e.PropertyName == nameof(BaseDockWidgetVM.IsFocused) && widget.IsFocused ? 1 : 0;
            widget.IsFocused = true;
            widget.IsActive = true;
            widget.IsActive = false;
            Assert.False(widget.IsFocused);
            widget.IsFocused = true;
            // Two raises are counted: the first IsFocused = true, and the second after IsActive =
            // false has cleared focus.
            Assert.Equal(2, raised);
        }

        [Fact]
        public void PropertyEntries_AreSortedByKeysThenName_OrAlphabetically()
        {
            var group = new PropertyItemsGroup("g", "key", new object[] { new Sorted() });
            string[] Names(PropertyEditorSortMode mode) => PropertyEntry.Create(group, mode, new ServicesProvider()).Select(x => x.DisplayName).ToArray();

            // equal keys fall back to the name, properties without key come last
            Assert.Equal(new[] { "Beta", "Zeta", "Alpha", "delta" }, Names(PropertyEditorSortMode.Key));
            // Lower-case delta lands between Beta and Zeta, so alphabetic order does not follow
            // character codes.
            Assert.Equal(new[] { "Alpha", "Beta", "delta", "Zeta" }, Names(PropertyEditorSortMode.Alphabetic));
        }

        [Fact]
        public void PropertyEntry_ReportsValuesAgainWhenAnItemChanges()
        {
            var counter = new Counter();
            // Counter has exactly one public property, Count, so a single entry is created.
            var entry = PropertyEntry.Create(new PropertyItemsGroup("g", "key", new object[] { counter }), PropertyEditorSortMode.Key, new ServicesProvider()).Single();
            var raised = new List<string>();
            entry.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // A change on the item's property must make the entry raise a change for Values.
            counter.Count = 3;
            // editors of all objects (e.g. the parent geometry editor) bind Values
            Assert.Contains(nameof(PropertyEntry.Values), raised);
        }

        [Fact]
        public void PropertyEntry_ConvertsTextFromAnEditorToThePropertyType()
        {
            var counter = new Counter();
            var entry = PropertyEntry.Create(new PropertyItemsGroup("g", "key", new object[] { counter }), PropertyEditorSortMode.Key, new ServicesProvider()).Single();

            // a TextBox bound to Value hands over a string
            entry.Value = "7";
            // Setting Value to the string 7 stores the int 7, so the entry converts the text to
            // the property type before writing it.
            Assert.Equal(7, counter.Count);
        }
    }
}
