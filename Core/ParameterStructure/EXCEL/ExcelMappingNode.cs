using SIMULTAN.Util;
using SIMULTAN.Util.Collections;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ParameterStructure.EXCEL
{
    /// <summary>
    /// One rule of the tree of rules of an <see cref="ExcelTool"/> that writes a component tree into sheet ranges.
    /// A rule handles the items given by its <see cref="Subject"/> (components, parameters, instances, ...) that match
    /// all of its <see cref="PatternsToMatchInProperty"/>. For each such item (an application of the rule) it writes the
    /// values of the item's <see cref="Properties"/> starting at its current cell, and applies its child rules to the item.
    /// <para>
    /// Positions: the first application of a root rule starts at cell (1,1) moved by <see cref="OffsetFromParent"/>;
    /// the first application of a child rule starts at the cell of the current application of its parent, moved by
    /// <see cref="OffsetFromParent"/>. Each further application is moved by <see cref="OffsetBtwApplications"/>.
    /// X counts columns, Y counts rows.
    /// </para>
    /// </summary>
    public class ExcelMappingNode : PropertyChangedBase
    {
        /// <summary>
        /// The name of the rule that stands for "no rule"
        /// </summary>
        public const string NOTHING_NAME = "Nothing";

        #region Properties

        /// <summary>
        /// The name of the rule
        /// </summary>
        public string NodeName
        {
            get { return this.nodeName; }
            set { this.SetProperty(ref this.nodeName, value); }
        }
        private string nodeName;

        /// <summary>
        /// The sheet the rule writes to
        /// </summary>
        public string SheetName
        {
            get { return this.sheetName; }
            set { this.SetProperty(ref this.sheetName, value); }
        }
        private string sheetName;

        /// <summary>
        /// What the rule writes. A new subject starts with no properties and no patterns, since those of the old subject
        /// name members the new one may not have; <see cref="Properties"/> is replaced by an empty dictionary.
        /// </summary>
        public MappingSubject Subject
        {
            get { return this.subject; }
            set
            {
                if (this.subject != value)
                {
                    this.subject = value;
                    this.PatternsToMatchInProperty.Clear();
                    this.Properties = new ObservableDictionary<string, Type>();
                    this.NotifyPropertyChanged(nameof(Subject));
                }
            }
        }
        private MappingSubject subject;

        /// <summary>
        /// The properties of the subject that are written, by name, with the type under which they are written.
        /// The values of one item are written in this order.
        /// </summary>
        public ObservableDictionary<string, Type> Properties
        {
            get { return this.properties; }
            set { this.SetProperty(ref this.properties, value); }
        }
        private ObservableDictionary<string, Type> properties;

        /// <summary>
        /// Patterns (property name, value) an item has to match to be handled by this rule. All patterns have to match.
        /// </summary>
        public ObservableCollection<(string, object)> PatternsToMatchInProperty { get; }

        /// <summary>
        /// Which components a rule with <see cref="MappingSubject.Component"/> handles
        /// </summary>
        public TraversalStrategy Strategy
        {
            get { return this.strategy; }
            set { this.SetProperty(ref this.strategy, value); }
        }
        private TraversalStrategy strategy;

        /// <summary>
        /// Offset (X = columns, Y = rows) of the first application from the cell of the parent's application,
        /// for root rules from cell (1,1)
        /// </summary>
        public System.Windows.Point OffsetFromParent
        {
            get { return new System.Windows.Point(this.offsetFromParentX, this.offsetFromParentY); }
            set
            {
                if (this.offsetFromParentX != (int)value.X || this.offsetFromParentY != (int)value.Y)
                {
                    this.offsetFromParentX = (int)value.X;
                    this.offsetFromParentY = (int)value.Y;
                    this.NotifyPropertyChanged(nameof(OffsetFromParent));
                }
            }
        }
        private int offsetFromParentX, offsetFromParentY;

        /// <summary>
        /// Offset (X = columns, Y = rows) between two applications of the rule
        /// </summary>
        public System.Windows.Point OffsetBtwApplications
        {
            get { return new System.Windows.Point(this.offsetBtwApplicationsX, this.offsetBtwApplicationsY); }
            set
            {
                if (this.offsetBtwApplicationsX != (int)value.X || this.offsetBtwApplicationsY != (int)value.Y)
                {
                    this.offsetBtwApplicationsX = (int)value.X;
                    this.offsetBtwApplicationsY = (int)value.Y;
                    this.NotifyPropertyChanged(nameof(OffsetBtwApplications));
                }
            }
        }
        private int offsetBtwApplicationsX, offsetBtwApplicationsY;

        /// <summary>Column offset of the first application, see <see cref="OffsetFromParent"/></summary>
        public int OffsetFromParentColumns => this.offsetFromParentX;
        /// <summary>Row offset of the first application, see <see cref="OffsetFromParent"/></summary>
        public int OffsetFromParentRows => this.offsetFromParentY;
        /// <summary>Column offset between applications, see <see cref="OffsetBtwApplications"/></summary>
        public int OffsetBtwApplicationsColumns => this.offsetBtwApplicationsX;
        /// <summary>Row offset between applications, see <see cref="OffsetBtwApplications"/></summary>
        public int OffsetBtwApplicationsRows => this.offsetBtwApplicationsY;

        /// <summary>
        /// How many cells the value of one property occupies
        /// </summary>
        public ExcelMappingRange RangeOfValuesPerProperty
        {
            get { return this.rangeOfValuesPerProperty; }
            set { this.SetProperty(ref this.rangeOfValuesPerProperty, value); }
        }
        private ExcelMappingRange rangeOfValuesPerProperty;

        /// <summary>
        /// True: the properties of one item are written side by side in a row; False: one below the other in a column
        /// </summary>
        public bool OrderHorizontally
        {
            get { return this.orderHorizontally; }
            set { this.SetProperty(ref this.orderHorizontally, value); }
        }
        private bool orderHorizontally;

        /// <summary>
        /// Inactive rules (and all rules below them) write nothing
        /// </summary>
        public bool NodeIsActive
        {
            get { return this.nodeIsActive; }
            set { this.SetProperty(ref this.nodeIsActive, value); }
        }
        private bool nodeIsActive;

        /// <summary>
        /// The parent rule, null for root rules
        /// </summary>
        public ExcelMappingNode Parent { get; private set; }

        /// <summary>
        /// The child rules, applied to each item this rule handles
        /// </summary>
        public ReadOnlyObservableCollection<ExcelMappingNode> Children { get; }
        private ObservableCollection<ExcelMappingNode> children = new ObservableCollection<ExcelMappingNode>();

        #endregion

        #region Init

        /// <summary>
        /// Creates a new rule and adds it to the children of its parent
        /// </summary>
        /// <param name="parent">The parent rule, null for a root rule</param>
        /// <param name="nodeName">The name</param>
        /// <param name="sheetName">The sheet to write to</param>
        /// <param name="subject">What the rule writes</param>
        /// <param name="properties">The properties to write (name, type), in order</param>
        /// <param name="rangeOfValuesPerProperty">How many cells one property value occupies</param>
        /// <param name="orderHorizontally">Whether the properties of one item are written in a row</param>
        /// <param name="patterns">The patterns items have to match</param>
        /// <param name="offsetFromParentColumns">Column offset of the first application</param>
        /// <param name="offsetFromParentRows">Row offset of the first application</param>
        /// <param name="offsetBtwApplicationsColumns">Column offset between applications</param>
        /// <param name="offsetBtwApplicationsRows">Row offset between applications</param>
        /// <param name="strategy">Which components a component rule handles</param>
        /// <param name="nodeIsActive">Whether the rule is active</param>
        public ExcelMappingNode(ExcelMappingNode parent, string nodeName, string sheetName, MappingSubject subject,
            IEnumerable<KeyValuePair<string, Type>> properties, ExcelMappingRange rangeOfValuesPerProperty, bool orderHorizontally,
            IEnumerable<(string, object)> patterns,
            int offsetFromParentColumns, int offsetFromParentRows, int offsetBtwApplicationsColumns, int offsetBtwApplicationsRows,
            TraversalStrategy strategy, bool nodeIsActive)
        {
            this.nodeName = nodeName;
            this.sheetName = sheetName;
            this.subject = subject;
            this.properties = new ObservableDictionary<string, Type>();
            if (properties != null)
                foreach (var p in properties)
                    this.properties.Add(p.Key, p.Value);
            this.rangeOfValuesPerProperty = rangeOfValuesPerProperty;
            this.orderHorizontally = orderHorizontally;
            this.PatternsToMatchInProperty = new ObservableCollection<(string, object)>(patterns ?? Enumerable.Empty<(string, object)>());
            this.offsetFromParentX = offsetFromParentColumns;
            this.offsetFromParentY = offsetFromParentRows;
            this.offsetBtwApplicationsX = offsetBtwApplicationsColumns;
            this.offsetBtwApplicationsY = offsetBtwApplicationsRows;
            this.strategy = strategy;
            this.nodeIsActive = nodeIsActive;

            this.Children = new ReadOnlyObservableCollection<ExcelMappingNode>(this.children);

            if (parent != null)
                parent.AddChildNode(this);
        }

        /// <summary>
        /// Creates a new rule with default settings: it writes the name of a component (root rule) or of each
        /// sub-component (child rule) to the parent's sheet, one application per row. A child rule is added to the parent.
        /// </summary>
        /// <param name="parent">The parent rule, null for a root rule</param>
        public static ExcelMappingNode Default_Rule(ExcelMappingNode parent)
        {
            return new ExcelMappingNode(parent, "Rule", parent?.SheetName ?? "Sheet1", MappingSubject.Component,
                new[] { new KeyValuePair<string, Type>("Name", typeof(string)) },
                ExcelMappingRange.SingleValue, true, null,
                parent == null ? 0 : 1, 0, 0, 1,
                parent == null ? TraversalStrategy.None : TraversalStrategy.Children, true);
        }

        /// <summary>
        /// Creates the rule that stands for "no rule". It is the first entry of <see cref="ExcelTool.InputRules"/>;
        /// components mapped to it are not written.
        /// </summary>
        public static ExcelMappingNode Nothing()
        {
            return new ExcelMappingNode(null, NOTHING_NAME, string.Empty, MappingSubject.Component, null,
                ExcelMappingRange.SingleValue, true, null, 0, 0, 0, 0, TraversalStrategy.None, false)
            {
                isNothing = true
            };
        }
        private bool isNothing = false;

        /// <summary>
        /// True when the rule stands for "no rule" (see <see cref="Nothing"/>)
        /// </summary>
        public static bool IsNothing(ExcelMappingNode node)
        {
            return node != null && node.isNothing;
        }

        /// <summary>
        /// Copies a rule with all rules below it. The copy gets the given name and is added to the children of
        /// the original's parent (root copies have no parent).
        /// </summary>
        /// <param name="original">The rule to copy</param>
        /// <param name="copyName">The name of the copy</param>
        public static ExcelMappingNode Copy(ExcelMappingNode original, string copyName)
        {
            return CopyTree(original, original.Parent, copyName);
        }

        private static ExcelMappingNode CopyTree(ExcelMappingNode original, ExcelMappingNode parent, string name)
        {
            var copy = new ExcelMappingNode(parent, name, original.SheetName, original.Subject, original.Properties,
                original.RangeOfValuesPerProperty, original.OrderHorizontally, original.PatternsToMatchInProperty,
                original.offsetFromParentX, original.offsetFromParentY, original.offsetBtwApplicationsX, original.offsetBtwApplicationsY,
                original.Strategy, original.NodeIsActive);
            foreach (var child in original.Children)
                CopyTree(child, copy, child.NodeName);
            return copy;
        }

        #endregion

        #region Children

        /// <summary>
        /// Adds a rule at the end of the children. The rule must not have a parent yet.
        /// </summary>
        public void AddChildNode(ExcelMappingNode child)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            if (child.Parent != null)
                throw new ArgumentException("The rule already has a parent", nameof(child));

            child.Parent = this;
            this.children.Add(child);
        }

        /// <summary>
        /// Removes a child rule
        /// </summary>
        /// <returns>True when the rule was a child of this rule</returns>
        public bool RemoveChildNode(ExcelMappingNode child)
        {
            if (this.children.Remove(child))
            {
                child.Parent = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves a child rule one position up
        /// </summary>
        public void MoveRuleUp(ExcelMappingNode child)
        {
            int index = this.children.IndexOf(child);
            if (index > 0)
                this.children.Move(index, index - 1);
        }

        /// <summary>
        /// Moves a child rule one position down
        /// </summary>
        public void MoveRuleDown(ExcelMappingNode child)
        {
            int index = this.children.IndexOf(child);
            if (index >= 0 && index < this.children.Count - 1)
                this.children.Move(index, index + 1);
        }

        #endregion

        /// <inheritdoc />
        public override string ToString()
        {
            return this.NodeName;
        }
    }
}
