/*
 * Code-behind for the mapping editor window, where mapping lines are drawn between parameters of a
 * data tree and a calculator tree. A drag from a parameter starts a line through StartDragCommand.
 * Mouse moves hit-test the element under the cursor to find a valid target parameter or to
 * highlight existing lines, and releasing the button either keeps the line or removes it. Line
 * positions are recomputed through the view model on each layout update and during a drag. Clicks
 * select a single line, the Delete key runs the view model's remove command, and closing the
 * window disposes the view model.
 */
using System;
using System.Linq;

using SIMULTAN.UI.Controls.Windows;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using SIMULTAN.UI.Controls.Behaviours;
using SIMULTAN.UI.Utils;
using SIMULTAN.Util;
using SIMULTAN.UI.Controls.FastTreeView;
using ComponentBuilder.ViewNEW.Components.Parameters;

namespace ComponentBuilder.ViewNEW.Components.Mappings
{
    /// <summary>
    /// Interaction logic for EditMappingWindow.xaml
    /// </summary>
    public partial class EditMappingWindow : DTOkCancelDialog, IDragCommandSource
    {
        public EditMappingWindowVM VM => (EditMappingWindowVM)this.DataContext;

        /// <summary>
        /// The line being drawn during a drag; null when no drag is in progress. Most of the mouse
        /// handlers branch on it.
        /// </summary>
        private MappingLineVM drawingLine;

        /// <summary>
        /// Exposed through IDragCommandSource and run when a drag starts on an item; the parameter
        /// is the drag source.
        /// </summary>
        public ICommand StartDragCommand { get; }

        public EditMappingWindow(EditMappingWindowVM vm)
        {
            DataContext = vm;
            InitializeComponent();

            // Both trees can scroll or change layout independently, so either one triggers a
            // recomputation of the line endpoints.
            PART_DataTree.LayoutUpdated += EditMappingWindow_LayoutUpdated;
            PART_CalculatorTree.LayoutUpdated += EditMappingWindow_LayoutUpdated;

            this.StartDragCommand = new LCommand(x => OnStartDragCommand(x));
        }

        private void OnStartDragCommand(object source)
        {
            ComponentListParameterVM param;
            if (VM.CanDrawMappingFrom(source, out param))
            {
                // Capturing the mouse keeps move and button-up events on this window even while
                // the cursor is outside it, so the drag always ends.
                this.CaptureMouse();

                // The direction follows the list the source parameter belongs to: a parameter from
                // the data component list draws towards the calculator, any other towards the data
                // side.
                MappingLineDirection dir = param.ComponentListVM == VM.DataComponentList ? MappingLineDirection.DataToCalculator : MappingLineDirection.CalculatorToData;
                drawingLine = VM.AddMapping(param, dir, PART_DataTree, PART_CalculatorTree, PART_LinesControl, Mouse.GetPosition(PART_LinesControl));

                // Highlights the end the line still has to reach.
                if (dir == MappingLineDirection.CalculatorToData) drawingLine.HighlightData = true;
                else drawingLine.HighlightCalculator = true;

                //Prevent Hit Testing while dragging
                this.PART_LinesControl.IsHitTestVisible = false;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            //Get hovered item
            Point posWindow = Mouse.GetPosition(this);
            Point posPartArea = Mouse.GetPosition(PART_LinesControl);
            HitTestResult hitResult = null;

            // The filter skips elements with IsHitTestVisible false and their children. The result
            // callback stops at the first hit, so hitResult holds the topmost visible element
            // under the cursor.
            VisualTreeHelper.HitTest(this, d =>
            {
                //Ignore elements which are not hit test visible (e.g. the lines while drawing)
                var ui = d as UIElement;
                if (ui != null && ui.IsHitTestVisible == false)
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                return HitTestFilterBehavior.Continue;
            }, r =>
            {
                hitResult = r;
                return HitTestResultBehavior.Stop;
            }, new PointHitTestParameters(posWindow));

            //Set all non-drawn lines to not highlighted
            VM.MappingLines.Where(x => x != drawingLine).ForEach(x => { x.IsHighlighted = false; x.HighlightData = false; x.HighlightCalculator = false; });

            //Reset the target parameter of the drawn line
            if (drawingLine != null)
            {
                // The target end is cleared first, so the line keeps a target only while the
                // cursor is actually over a valid parameter.
                if (drawingLine.Direction == MappingLineDirection.DataToCalculator) drawingLine.CalculatorParameter = null;
                else drawingLine.DataParameter = null;
            }
            

            if (hitResult != null && hitResult.VisualHit != null)
            {
                //Find the tree item of the hovered element			
                FastTreeViewListBoxItem treeItem = XamlUtils.FindParent<FastTreeViewListBoxItem>(hitResult.VisualHit);
                if (treeItem != null)
                {
                    //Get the component which is hovered
                    ComponentListParameterVM paramVM = treeItem.Content as ComponentListParameterVM;
                    if (paramVM != null)
                    {
                        //If we are drawing a line -> check if we can draw to the component
                        //Otherwise highlight all lines ending in that component
                        if (drawingLine != null)
                        {
                            // Besides the view model check, the hovered item must sit in the
                            // opposite tree, so a line cannot end in the tree it started from.
                            if (VM.CanDrawMappingTo(paramVM, drawingLine.Direction))
                            {
                                if (drawingLine.Direction == MappingLineDirection.DataToCalculator && treeItem.Owner == PART_CalculatorTree)
                                {
                                    drawingLine.CalculatorParameter = paramVM;
                                }
                                else if (drawingLine.Direction == MappingLineDirection.CalculatorToData && treeItem.Owner == PART_DataTree)
                                {
                                    drawingLine.DataParameter = paramVM;
                                }
                            }
                        }
                        else
                        {
                            // Without a drag, hovering a parameter highlights every line touching
                            // it and marks the far end of each line.
                            foreach (var line in VM.MappingLines.Where(x => x.DataParameter == paramVM))
                            {
                                line.IsHighlighted = true;
                                line.HighlightCalculator = true;
                            }

                            foreach (var line in VM.MappingLines.Where(x => x.CalculatorParameter == paramVM))
                            {
                                line.IsHighlighted = true;
                                line.HighlightData = true;
                            }
                        }
                    }
                }
            }


            //Check for temporary mapping
            if (drawingLine != null)
            {
                // Moves the loose end of the drawn line to the cursor position within the lines
                // area.
                VM.UpdateMappingLines(PART_DataTree, PART_CalculatorTree, PART_LinesControl, posPartArea);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            //Check for temporary mapping
            if (drawingLine != null)
            {
                //Enable hit testing
                this.PART_LinesControl.IsHitTestVisible = true;

                // A line released without a target parameter is discarded; a line with a target
                // stays in MappingLines.
                if ((drawingLine.Direction == MappingLineDirection.DataToCalculator && drawingLine.CalculatorParameter == null) ||
                    (drawingLine.Direction == MappingLineDirection.CalculatorToData && drawingLine.DataParameter == null))
                {
                    VM.MappingLines.Remove(drawingLine);
                }

                drawingLine.HighlightCalculator = false;
                drawingLine.HighlightData = false;
                drawingLine = null;

                this.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// The view model is disposed once the window is closed; the window and its view model are
        /// not reused afterwards.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ((EditMappingWindowVM)this.DataContext).Dispose();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            //Remove the selected mapping (contained in the vm)
            if (e.Key == Key.Delete)
            {
                // Which mapping is removed is decided by the view model, based on its current
                // selection.
                VM.RemoveCommand.Execute(null);
            }

            base.OnKeyDown(e);
        }

        #region Update Lines Pos

        private void EditMappingWindow_LayoutUpdated(object sender, EventArgs e)
        {
            //Do not update while drawing a line - when the window is resized while this is open we have the wrong coordinate because of this
            if (drawingLine == null)
                VM.UpdateMappingLines(PART_DataTree, PART_CalculatorTree, PART_LinesControl, Mouse.GetPosition(PART_LinesControl));
        }

        #endregion

        private void PART_LineCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //When the user clicks on a line - select it
            if (sender is FrameworkElement el)
            {
                if (el.DataContext is MappingLineVM lineVM)
                {
                    // Selects exactly the clicked line and deselects all others.
                    VM.MappingLines.ForEach(x => x.IsSelected = (x == lineVM));

                    // Marking the event handled keeps ancestor handlers registered in the usual
                    // way, such as a deselecting one, from running for this click.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Clicks that reach this handler deselect every line.
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Deselect all lines
            VM.MappingLines.ForEach(x => x.IsSelected = false);
        }
    }
}
