using ComponentBuilder.ViewNEW.Components.Calculations.CalculationElements;
using ParameterStructure.Calculations;
using ParameterStructure.Parameter;
using ParameterStructure.SimObjects;
using SIMULTAN.UI;
using SIMULTAN.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ComponentBuilder.ViewNEW.Components.Calculations
{
    /// <summary>
    /// The view model containing all UI logic for the multi value calculation window
    /// </summary>
    public class MultiValueCalculationWindowVM : ViewModelBase
    {
        /// <summary>
        /// Maps a property name raised by the calculation to the view model properties that depend
        /// on it. ResultAggregation feeds both radio flags, and State feeds IsValidExpression, so
        /// one change in the calculation can raise several notifications here.
        /// </summary>
        private static Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(Expression), new List<string>() { nameof(Expression) } },
            { nameof(OverrideResult), new List<string>() { nameof(OverrideResult) } },
            { nameof(IterationCount), new List<string>() { nameof(IterationCount) } },
            { nameof(ParameterStructure.Parameter.Calculation.ResultAggregation), new List<string>() { nameof(IsAveraging), nameof(IsSeparate) } },
            { nameof(ParameterStructure.Parameter.Calculation.State), new List<string>() { nameof(IsValidExpression) } }
        };

        #region Commands

        /// <summary>
        /// Command to display the help window
        /// </summary>
        public ICommand ShowHelpCommand { get; }

        #endregion

        #region Properties

        /// <summary>
        /// The calculation that is displayed and edited
        /// </summary>
        public Calculation Calculation { get; }

        /// <summary>
        /// The expression of the calculation
        /// </summary>
        public string Expression
        {
            get => this.Calculation.Expression;
            set => this.Calculation.Expression = value;
        }
        private MultiValueCalculationHelpWindow helpWindow;

        /// <summary>
        /// Owned by this view model. Each element is disposed when the list is replaced or when
        /// this object is disposed.
        /// </summary>
        private List<BaseCalculationElement> calculationElements;

        /// <summary>
        /// The calculation elements representing the expression
        /// </summary>
        public List<BaseCalculationElement> CalculationElements
        {
            get => calculationElements;
            set
            {
                // Old elements are disposed before the new list is stored, so nodes that are no
                // longer shown stop raising notifications. Assigning the same list again would
                // dispose the elements that stay on screen.
                if (calculationElements != null)
                { calculationElements.ForEach(x => x.Dispose()); }
                calculationElements = value;
                NotifyPropertyChanged();
            }
        }

        private object previewElement;

        /// <summary>
        /// The currently displayed preview element
        /// </summary>
        public object PreviewElement
        {
            get => previewElement;
            set
            {
                if (previewElement != value)
                {
                    previewElement = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// <see cref="ParameterStructure.Parameter.Calculation.OverrideResult"/>
        /// </summary>
        public bool OverrideResult
        {
            get => this.Calculation.OverrideResult;
            set => this.Calculation.OverrideResult = value;
        }

        /// <summary>
        /// <see cref="ParameterStructure.Parameter.Calculation.IterationCount"/>
        /// </summary>
        public int IterationCount
        {
            get => this.Calculation.IterationCount;
            set => this.Calculation.IterationCount = value;
        }

        /// <summary>
        /// Flag if the results per variable should be combined by taking the average
        /// </summary>
        public bool IsAveraging
        {
            get => Calculation.ResultAggregation == ResultAggregationMethod.Average;
            // A setter meant for a radio button. Setting false is ignored, because unchecking
            // happens when the other option is set to true.
            set
            {
                if (value == true)
                { Calculation.ResultAggregation = ResultAggregationMethod.Average; }
            }
        }
        /// <summary>
        /// Flag if the Results per variable should be given seperately
        /// </summary>
        public bool IsSeparate
        {
            get => Calculation.ResultAggregation == ResultAggregationMethod.Separate;
            set
            {
                if (value == true)
                { Calculation.ResultAggregation = ResultAggregationMethod.Separate; }
            }
        }


        /// <summary>
        /// Flag if the expression is valid
        /// </summary>
        public bool IsValidExpression
        {
            get => !Calculation.State.HasFlag(CalculationValidity.ExpressionInvalid);
        }

        #endregion

        /// <summary>
        /// Subscribes to the calculation and builds the elements straight away. The handler is
        /// removed only in Dispose, so this view model must be disposed to release the calculation.
        /// </summary>
        public MultiValueCalculationWindowVM(Calculation calculation)
        {
            this.Calculation = calculation;
            this.Calculation.PropertyChanged += Calculation_PropertyChanged;

            ShowHelpCommand = new LCommand((x) =>
            {
                this.OnShowHelpCommand();
            });

            this.UpdateElements();
        }

        /// <summary>
        /// Called when the parent window is closed
        /// </summary>
        internal void Closed()
        {
            // Closing the help window raises HelpWindow_Closed, which clears the field.
            if (helpWindow != null)
                helpWindow.Close();
        }

        /// <summary>
        /// Triggered by the ShowHelpCommand. Shows the help window.
        /// </summary>
        private void OnShowHelpCommand()
        {
            // At most one help window exists at a time. A second request only brings the open
            // window into focus.
            if (helpWindow != null)
            {
                helpWindow.Focus();
                return;
            }

            this.helpWindow = new MultiValueCalculationHelpWindow();
            this.helpWindow.Closed += HelpWindow_Closed;
            this.helpWindow.Show();
        }

        /// <summary>
        /// Called when the Help Window is closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HelpWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribing and clearing the field lets the next request create a new help window.
            this.helpWindow.Closed -= HelpWindow_Closed;
            this.helpWindow = null;
        }

        /// <summary>
        /// Called when a property in the calculation changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Calculation_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (propertyTranslation.TryGetValue(e.PropertyName, out List<string> newProperties))
            {
                newProperties.ForEach(x => this.NotifyPropertyChanged(x));
            }

            // A new expression rebuilds the whole element list, and new binary elements are marked
            // as reset.
            if (e.PropertyName == nameof(Expression))
            {
                this.UpdateElements(true);
            }
        }

        /// <summary>
        /// Creates the calculation elements from the expression
        /// </summary>
        private void UpdateElements(bool markReset = false)
        {
            List <BaseCalculationElement> elements = new List<BaseCalculationElement>();

            // The change to IsMultiValueCalculation may raise PropertyChanged on the calculation
            // while the list is still being built.
            if (!Calculation.IsMultiValueCalculation)
            {
                Calculation.IsMultiValueCalculation = true;
                markReset = true;
            }

            if (this.Calculation.MultiValueCalculation != null && !Calculation.State.HasFlag(CalculationValidity.ExpressionInvalid))
            { ConvertElement(this.Calculation, this.Calculation.MultiValueCalculation, elements, 0, markReset); }

            this.CalculationElements = elements;
        }

        /// <summary>
        /// Converts a <see cref="MultiValueExpression"/> node to a representative ui element
        /// </summary>
        /// <param name="calculation"></param>
        /// <param name="operand"></param>
        /// <param name="elements"></param>
        /// <param name="recursion"></param>
        private void ConvertElement(Calculation calculation, MultiValueExpression operand, List<BaseCalculationElement> elements, int recursion, bool markReset)
        {
            if (operand is MultiValueExpressionBinary binaryFunction)
            {
                //Function (X + Y) => U( B(X) + B(Y) )

                //Create and connect brackets
                OpeningBracketCalculationElement leftBracket = null;
                ClosingBracketCalculationElement rightBracket = null;
                // For example, (a+b)*c produces a, +, b inside brackets, then *, then c. The outer
                // * gets no brackets.
                if (recursion != 0)
                {
                    leftBracket = new OpeningBracketCalculationElement(calculation);
                    rightBracket = new ClosingBracketCalculationElement(calculation);
                    leftBracket.HighlightElements.Add(rightBracket);
                    rightBracket.HighlightElements.Add(leftBracket);
                    elements.Add(leftBracket);
                }

                //Convert left branch
                ConvertElement(calculation, binaryFunction.Left, elements, recursion + 1, markReset);

                //Transform binary operation
                elements.Add(new BinaryFunctionCalculationElement(binaryFunction, calculation) { IsReset = markReset});

                //Convert right branch
                ConvertElement(calculation, binaryFunction.Right, elements, recursion + 1, markReset);

                //Add closing bracket
                if (recursion != 0)
                { elements.Add(rightBracket); }
            }
            else if (operand is MultiValueExpressionUnary unaryFunction)
            {
                //Create and connect brackets
                var leftBracket = new OpeningBracketCalculationElement(calculation);
                var rightBracket = new ClosingBracketCalculationElement(calculation);
                leftBracket.HighlightElements.Add(rightBracket);
                rightBracket.HighlightElements.Add(leftBracket);

                //Create and connect function
                var function = new UnaryFunctionCalculationElement(unaryFunction, calculation);
                // The brackets and the function highlight one another, so focusing any of the
                // three lights up all of them.
                function.HighlightElements.Add(leftBracket);
                function.HighlightElements.Add(rightBracket);
                leftBracket.HighlightElements.Add(function);
                rightBracket.HighlightElements.Add(function);

                //Add to control

                elements.Add(function);
                // The order function, opening bracket, operand, closing bracket gives the display
                // "-(x)".
                elements.Add(leftBracket);
                ConvertElement(calculation, unaryFunction.Operand, elements, recursion + 1, markReset);
                elements.Add(rightBracket);
            }
            else if (operand is MultiValueExpressionParameter parameter)
            {
                elements.Add(new VariableCalculationElement(parameter, calculation));
            }
            else if (operand is MultiValueExpressionDoubleConstant)
            {
                MultiValueExpressionDoubleConstant constant = operand as MultiValueExpressionDoubleConstant;
                elements.Add(new ConstantCalculationElement(constant, calculation));
            }
        }

        #region Dispose

        /// <summary>
        /// Disposes this object
        /// </summary>
        /// <param name="disposing">true if this method was called manually. false if this method was called by the GC</param>
        protected override void Dispose(bool disposing)
        {
            // The guard makes a second Dispose call skip releasing the elements and the handler.
            if (!IsDisposed)
            {
                this.CalculationElements.ForEach(x => x.Dispose());

                this.Calculation.PropertyChanged -= Calculation_PropertyChanged;
            }

            base.Dispose(disposing);
        }

        #endregion

    }
}
