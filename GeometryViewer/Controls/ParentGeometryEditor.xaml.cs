/*
 * A WPF user control that shows the parent geometry shared by a set of items and lets the user
 * detach those items from their parents. Assigning Values calls UpdateValues, which keeps the
 * items that implement IParentGeometryEditorItem and derives the read-only HasSameValue, HasParent
 * and ParentName properties from them. Once OnApplyTemplate wires up the button, a click unparents
 * each item that has a parent, bundles the results into one GroupUndoItem registered with
 * UndoRedoManager, and then recomputes the displayed state. Unparenting only runs when both Values
 * and UndoRedoManager are set.
 */
using GeometryViewer.Model.Geometry;
using SIMULTAN.Util.UndoRedo;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GeometryViewer.Controls
{
    /// <summary>
    /// Interaction logic for ParentGeometryEditor.xaml
    /// </summary>
    public partial class ParentGeometryEditor : UserControl
    {
        public static readonly DependencyProperty ValuesProperty =
            DependencyProperty.Register("Values", typeof(IEnumerable<object>), typeof(ParentGeometryEditor),
                new PropertyMetadata(null, Values_Changed));

        public IEnumerable<object> Values
        {
            get { return (IEnumerable<object>)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        /// <summary>
        /// Items that do not implement the interface are silently dropped. The list is rebuilt on
        /// every access, and LINQ throws if Values is null, so callers check Values first.
        /// </summary>
        private List<IParentGeometryEditorItem> ValuesTyped => Values.Where(x => x is IParentGeometryEditorItem).Select(x => (IParentGeometryEditorItem)x).ToList();

        /// <summary>
        /// This only runs when a different sequence is assigned, so changes made inside the same
        /// sequence are not picked up here.
        /// </summary>
        private static void Values_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ParentGeometryEditor).UpdateValues();
        }



        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(ParentGeometryEditor), new PropertyMetadata(false));


        /// <summary>
        /// The key is private, so only this class or derived classes can set the value; outside
        /// code can only read or bind to it.
        /// </summary>
        private static readonly DependencyPropertyKey HasSameValuePropertyKey =
            DependencyProperty.RegisterReadOnly("HasSameValue", typeof(bool), typeof(ParentGeometryEditor), new PropertyMetadata(true));
        public static readonly DependencyProperty HasSameValueProperty = HasSameValuePropertyKey.DependencyProperty;

        public bool HasSameValue
        {
            get { return (bool)GetValue(HasSameValueProperty); }
            protected set { SetValue(HasSameValuePropertyKey, value); }
        }
        private static readonly DependencyPropertyKey HasParentPropertyKey =
            DependencyProperty.RegisterReadOnly("HasParent", typeof(bool), typeof(ParentGeometryEditor), new PropertyMetadata(true));
        public static readonly DependencyProperty HasParentProperty = HasParentPropertyKey.DependencyProperty;

        public bool HasParent
        {
            get { return (bool)GetValue(HasParentProperty); }
            protected set { SetValue(HasParentPropertyKey, value); }
        }
        private static readonly DependencyPropertyKey ParentNamePropertyKey =
            DependencyProperty.RegisterReadOnly("ParentName", typeof(string), typeof(ParentGeometryEditor), new PropertyMetadata(null));
        public static readonly DependencyProperty ParentNameProperty = ParentNamePropertyKey.DependencyProperty;

        public string ParentName
        {
            get { return (string)GetValue(ParentNameProperty); }
            protected set { SetValue(ParentNamePropertyKey, value); }
        }
        
        public UndoRedoManager UndoRedoManager
        {
            get { return (UndoRedoManager)GetValue(UndoRedoManagerProperty); }
            set { SetValue(UndoRedoManagerProperty, value); }
        }
        public static readonly DependencyProperty UndoRedoManagerProperty =
            DependencyProperty.Register("UndoRedoManager", typeof(UndoRedoManager), typeof(ParentGeometryEditor), new PropertyMetadata(null));        
                

        public ParentGeometryEditor()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The button is looked up by name in the template; if the template has no such Button,
            // no handler is attached and unparenting cannot be triggered.
            if (GetTemplateChild("PART_Button_Unparent") is Button unparentButton)
                unparentButton.Click += UnparentButton_Click;
        }

        private void UnparentButton_Click(object sender, RoutedEventArgs e)
        {
            if (Values != null && UndoRedoManager != null)
            {
                // Grouping every Unparent result lets one undo step restore all affected items
                // together.
                GroupUndoItem item = new GroupUndoItem();

                foreach (var item_typed in ValuesTyped)
                    if (item_typed.Parent != null)
                        item.Items.Add(item_typed.Unparent());

                // The group is registered even when no item had a parent, in which case it holds
                // no entries.
                UndoRedoManager.Register(item);
                // An explicit refresh is needed because the Values reference has not changed, so
                // Values_Changed will not fire.
                UpdateValues();
            }
        }

        private void UpdateValues()
        {
            if (Values != null)
            {
                var vals = ValuesTyped;

                if (vals.Count > 0)
                {
                    // Every parent is compared with the first one. For example, parents (model 1,
                    // geometry 5) and (1, 5) give true, while (1, 5) and null give false.
                    HasSameValue = vals.All(x => IsSame(x.Parent, vals[0].Parent));

                    // The name always comes from the first item, even when HasSameValue is false
                    // and the other items have different parents.
                    if (vals[0].Parent != null && vals[0].Parent.Target != null)
                    {
                        ParentName = vals[0].Parent.Target.Name;
                        HasParent = true;
                    }
                    else
                    {
                        ParentName = null;
                        HasParent = false;
                    }
                }
                else
                {
                    // With no usable items, HasParent stays true and the name is cleared. This
                    // differs from a null Values, where HasParent is false.
                    HasSameValue = true;
                    HasParent = true;
                    ParentName = null;
                }
            }
            else
            {
                HasSameValue = true;
                ParentName = null;
                HasParent = false;
            }
        }

        /// <summary>
        /// Two references match when both are null, or when both their ModelID and GeometryID are
        /// equal; object identity plays no part.
        /// </summary>
        private bool IsSame(GeometryReference r1, GeometryReference r2)
        {
            if (r1 == null && r2 == null) return true;
            if (r1 == null || r2 == null) return false;

            return r1.ModelID == r2.ModelID && r1.GeometryID == r2.GeometryID;
        }
    }
}
