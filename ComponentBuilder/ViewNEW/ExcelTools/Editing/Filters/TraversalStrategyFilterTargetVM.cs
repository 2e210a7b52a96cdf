/*
 * Edits the traversal strategy stored on an ExcelMappingNode rather than a value in a filter list,
 * so the base gets a null list and index -1. SelectedStrategy reads and writes the node's Strategy
 * directly. The node's PropertyChanged is passed on through a name-translation table, so bindings
 * update when Strategy changes elsewhere, and Dispose detaches that handler.
 */
using ParameterStructure.EXCEL;
using System.Collections.Generic;
using System.ComponentModel;

namespace ComponentBuilder.ViewNEW.ExcelTools.Editing.Filters
{
    /// <summary>
    /// The view model used for <see cref="TraversalStrategy"/> filtering
    /// </summary>
    public class TraversalStrategyFilterTargetVM : BaseFilterTargetVM
    {
        /// <summary>
        /// Only Strategy is translated, to SelectedStrategy; other node property names are ignored.
        /// </summary>
        private static Dictionary<string, List<string>> propertyTranslation = new Dictionary<string, List<string>>()
        {
            { nameof(ExcelMappingNode.Strategy), new List<string>() { nameof(SelectedStrategy) } },
        };

        private ExcelMappingNode Rule { get; }

        /// <summary>
        /// Gets or sets the evaluation strategy
        /// </summary>
        public TraversalStrategy SelectedStrategy
        {
            get
            {
                return Rule.Strategy;
            }
            set
            {
                // The setter raises no notice itself; SelectedStrategy is refreshed only through
                // Rule_PropertyChanged.
                Rule.Strategy = value;
            }
        }
        /// <summary>
        /// Gets a list of available traversal strategies
        /// </summary>
        public static IEnumerable<TraversalStrategy> AvailableStrategies { get; } = new List<TraversalStrategy>()
        {
            TraversalStrategy.Ancestors,
            TraversalStrategy.Children,
            TraversalStrategy.None,
        };
        /// <summary>
        /// Creates a new instance
        /// </summary>
        public TraversalStrategyFilterTargetVM(ExcelMappingNode rule) : base(null, -1)
        {
            this.Rule = rule;
            // Removed again in Dispose; until then the node keeps this view model reachable.
            rule.PropertyChanged += Rule_PropertyChanged;
        }

        private void Rule_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (propertyTranslation.TryGetValue(e.PropertyName, out var names))
            {
                names.ForEach(x => NotifyPropertyChanged(x));
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Guarded so the handler is detached only on the first call.
            if (!IsDisposed)
            {
                Rule.PropertyChanged -= Rule_PropertyChanged;
            }

            base.Dispose(disposing);
        }
    }
}
