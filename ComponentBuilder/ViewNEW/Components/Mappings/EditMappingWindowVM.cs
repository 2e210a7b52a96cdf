using ComponentBuilder.ViewNEW.Components.Filter;
using ComponentBuilder.ViewNEW.Components.Parameters;
using ComponentBuilder.ViewNEW.MainWindowContent;
using ParameterStructure.Component;
using ParameterStructure.Mapping;
using SIMULTAN.UI;
using SIMULTAN.UI.Controls.FastTreeView;
using SIMULTAN.UI.Services;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Component = ParameterStructure.Component.Component;

namespace ComponentBuilder.ViewNEW.Components.Mappings
{
    /// <summary>
    /// ViewModel of the <see cref="EditMappingWindow"/>. Shows the data component and the calculator component of a
    /// <see cref="CalculatorMapping"/> side by side and the parameter pairs of the mapping as lines between them.
    /// The lines are edited here; <see cref="CommitChanges"/> writes them into the mapping.
    /// </summary>
    public class EditMappingWindowVM : ViewModelBase
    {
        private CalculatorMapping mapping;

        /// <summary>
        /// The tree of the data component (components and parameters)
        /// </summary>
        public ComponentListVM DataComponentList { get; }

        /// <summary>
        /// The tree of the calculator component (components and parameters)
        /// </summary>
        public ComponentListVM CalculatorComponentList { get; }

        /// <summary>
        /// The parameter pairs of the mapping, as lines
        /// </summary>
        public ObservableCollection<MappingLineVM> MappingLines { get; } = new ObservableCollection<MappingLineVM>();

        /// <summary>
        /// Removes the selected lines
        /// </summary>
        public ICommand RemoveCommand { get; }

        /// <summary>
        /// Pairs whose parameters are not shown in the trees (e.g. because the user may not read them). They are kept
        /// unchanged by <see cref="CommitChanges"/>
        /// </summary>
        private List<CalculatorParameterMapping> hiddenInputs = new List<CalculatorParameterMapping>();
        private List<CalculatorParameterMapping> hiddenOutputs = new List<CalculatorParameterMapping>();

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="mapping">The mapping to edit</param>
        /// <param name="dataComponent">The component that owns the mapping</param>
        /// <param name="rootProject">The project that contains the components</param>
        public EditMappingWindowVM(CalculatorMapping mapping, Component dataComponent, SIMULTAN.Project.Project.HierarchicalProject rootProject,
            IServicesProvider serviceProvider)
        {
            this.mapping = mapping;

            var mainWindowVM = serviceProvider.GetService<MainWindowVM>();
            var usersManager = rootProject.AllProjectDataManagers.UsersManager;

            this.DataComponentList = new ReadOnlyComponentListVM(rootProject, usersManager, mainWindowVM, serviceProvider,
                new ObservableCollection<Component> { dataComponent }, false, new ParameterGenerationFilter());
            this.CalculatorComponentList = new ReadOnlyComponentListVM(rootProject, usersManager, mainWindowVM, serviceProvider,
                new ObservableCollection<Component> { mapping.Calculator }, false, new ParameterGenerationFilter());
            ExpandAll(this.DataComponentList);
            ExpandAll(this.CalculatorComponentList);

            foreach (var pair in mapping.InputMapping)
            {
                var data = this.DataComponentList.GetVM(pair.DataParameter);
                var calculator = this.CalculatorComponentList.GetVM(pair.CalculatorParameter);
                if (data != null && calculator != null)
                    this.MappingLines.Add(new MappingLineVM(MappingLineDirection.DataToCalculator, data, calculator));
                else
                    this.hiddenInputs.Add(pair);
            }
            foreach (var pair in mapping.OutputMapping)
            {
                var data = this.DataComponentList.GetVM(pair.DataParameter);
                var calculator = this.CalculatorComponentList.GetVM(pair.CalculatorParameter);
                if (data != null && calculator != null)
                    this.MappingLines.Add(new MappingLineVM(MappingLineDirection.CalculatorToData, data, calculator));
                else
                    this.hiddenOutputs.Add(pair);
            }

            this.RemoveCommand = new LCommand(x => this.MappingLines.RemoveWhere(l => l.IsSelected), x => this.MappingLines.Any(l => l.IsSelected));
        }

        private static void ExpandAll(ComponentListVM list)
        {
            foreach (var slot in list.Slots)
                slot.IsExpanded = true;
            foreach (var component in list.Components)
                component.IsExpanded = true;
        }

        /// <summary>
        /// Checks whether a line may start at a dragged item. Lines start at parameters of either tree; an output pair
        /// (started in the calculator tree) needs a calculator parameter that is written by the calculator
        /// </summary>
        /// <param name="source">The dragged item</param>
        /// <param name="param">The parameter where the line starts, or null</param>
        /// <returns>True when a line can start at the item</returns>
        public bool CanDrawMappingFrom(object source, out ComponentListParameterVM param)
        {
            param = source as ComponentListParameterVM;
            if (param == null)
                return false;

            if (param.ComponentListVM == this.DataComponentList)
                return true;
            if (param.ComponentListVM == this.CalculatorComponentList)
                return IsWritable(param);

            param = null;
            return false;
        }

        /// <summary>
        /// Checks whether a line drawn in the given direction may end at a parameter: the parameter is in the other tree,
        /// it is not the target of another line of the same direction, and the data parameter of an output pair is
        /// writable
        /// </summary>
        /// <param name="target">The hovered parameter</param>
        /// <param name="direction">The direction of the drawn line</param>
        /// <returns>True when the line can end at the parameter</returns>
        public bool CanDrawMappingTo(ComponentListParameterVM target, MappingLineDirection direction)
        {
            if (target == null)
                return false;

            if (direction == MappingLineDirection.DataToCalculator)
            {
                return target.ComponentListVM == this.CalculatorComponentList &&
                    !this.MappingLines.Any(x => x.Direction == direction && x.CalculatorParameter == target);
            }
            else
            {
                return target.ComponentListVM == this.DataComponentList && IsWritable(target) &&
                    !this.MappingLines.Any(x => x.Direction == direction && x.DataParameter == target);
            }
        }

        private static bool IsWritable(ComponentListParameterVM parameter)
        {
            var propagation = parameter.Parameter.Propagation;
            return propagation == InfoFlow.Output || propagation == InfoFlow.MIXED;
        }

        /// <summary>
        /// Starts a new line at a parameter. The open end follows the mouse until it is set
        /// </summary>
        /// <param name="param">The parameter where the line starts</param>
        /// <param name="direction">The direction of the line</param>
        /// <param name="dataTree">The tree of the data component</param>
        /// <param name="calculatorTree">The tree of the calculator component</param>
        /// <param name="linesControl">The control in whose coordinates the lines are drawn</param>
        /// <param name="mousePosition">The mouse position in coordinates of <paramref name="linesControl"/></param>
        public MappingLineVM AddMapping(ComponentListParameterVM param, MappingLineDirection direction, FrameworkElement dataTree,
            FrameworkElement calculatorTree, FrameworkElement linesControl, Point mousePosition)
        {
            var line = direction == MappingLineDirection.DataToCalculator ?
                new MappingLineVM(direction, param, null) : new MappingLineVM(direction, null, param);
            this.MappingLines.Add(line);
            UpdateMappingLine(line, dataTree, calculatorTree, linesControl, mousePosition);
            return line;
        }

        /// <summary>
        /// Recomputes the curves of all lines
        /// </summary>
        /// <param name="dataTree">The tree of the data component</param>
        /// <param name="calculatorTree">The tree of the calculator component</param>
        /// <param name="linesControl">The control in whose coordinates the lines are drawn</param>
        /// <param name="mousePosition">The mouse position in coordinates of <paramref name="linesControl"/> (used for open ends)</param>
        public void UpdateMappingLines(FrameworkElement dataTree, FrameworkElement calculatorTree, FrameworkElement linesControl, Point mousePosition)
        {
            foreach (var line in this.MappingLines)
                UpdateMappingLine(line, dataTree, calculatorTree, linesControl, mousePosition);
        }

        private static void UpdateMappingLine(MappingLineVM line, FrameworkElement dataTree, FrameworkElement calculatorTree,
            FrameworkElement linesControl, Point mousePosition)
        {
            var start = AnchorPoint(line.DataParameter, dataTree, linesControl, true) ?? mousePosition;
            var end = AnchorPoint(line.CalculatorParameter, calculatorTree, linesControl, false) ?? mousePosition;
            if (line.Geometry is PathGeometry old && old.Figures[0].StartPoint == start && ((BezierSegment)old.Figures[0].Segments[0]).Point3 == end)
                return;

            double bend = Math.Max(20.0, Math.Abs(end.X - start.X) / 2.0);
            var figure = new PathFigure() { StartPoint = start };
            figure.Segments.Add(new BezierSegment(new Point(start.X + bend, start.Y), new Point(end.X - bend, end.Y), end, true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            geometry.Freeze();
            line.Geometry = geometry;
        }

        /// <summary>
        /// Returns the point where a line meets the shown item of a parameter (the right edge in the data tree, the left
        /// edge in the calculator tree). When the parameter is not shown (a parent is collapsed or it is scrolled out),
        /// the nearest shown parent is used. Returns null when there is no parameter or no shown item
        /// </summary>
        private static Point? AnchorPoint(BaseComponentListVM item, FrameworkElement tree, FrameworkElement linesControl, bool rightEdge)
        {
            var fastTree = tree as FastTreeView;
            if (item == null || fastTree == null || linesControl == null)
                return null;

            for (var current = item; current != null; current = current.Parent)
            {
                var container = fastTree.ContainerFromItem(current);
                if (container != null && container.IsVisible)
                {
                    var local = new Point(rightEdge ? container.ActualWidth : 0.0, container.ActualHeight / 2.0);
                    return container.TranslatePoint(local, linesControl);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the lines into the mapping: the input pairs are replaced by the <see cref="MappingLineDirection.DataToCalculator"/>
        /// lines, the output pairs by the <see cref="MappingLineDirection.CalculatorToData"/> lines. Unfinished lines are ignored
        /// </summary>
        public void CommitChanges()
        {
            var complete = this.MappingLines.Where(x => x.DataParameter != null && x.CalculatorParameter != null).ToList();

            this.mapping.InputMapping.Clear();
            foreach (var pair in this.hiddenInputs)
                this.mapping.InputMapping.Add(pair);
            foreach (var line in complete.Where(x => x.Direction == MappingLineDirection.DataToCalculator))
                this.mapping.InputMapping.Add(new CalculatorParameterMapping(line.DataParameter.Parameter, line.CalculatorParameter.Parameter));

            this.mapping.OutputMapping.Clear();
            foreach (var pair in this.hiddenOutputs)
                this.mapping.OutputMapping.Add(pair);
            foreach (var line in complete.Where(x => x.Direction == MappingLineDirection.CalculatorToData))
                this.mapping.OutputMapping.Add(new CalculatorParameterMapping(line.DataParameter.Parameter, line.CalculatorParameter.Parameter));
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                this.DataComponentList.Dispose();
                this.CalculatorComponentList.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
