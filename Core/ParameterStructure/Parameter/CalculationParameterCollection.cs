using ParameterStructure.Calculations;
using ParameterStructure.Component;
using SIMULTAN.Util.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ParameterStructure.Parameter
{
    /// <summary>
    /// The input or return parameters of a calculation: symbol → bound parameter (null while unbound), in the order of
    /// the symbols. Every symbol also has <see cref="CalculationParameterMetaData"/> for multi-value calculations.
    /// </summary>
    public class CalculationParameterCollection : ObservableDictionary<string, Parameter>
    {
        private readonly Dictionary<string, CalculationParameterMetaData> metaData = new Dictionary<string, CalculationParameterMetaData>();

        /// <summary>
        /// Returns the settings of a symbol (created when the symbol has none yet)
        /// </summary>
        public CalculationParameterMetaData GetMetaData(string symbol)
        {
            if (!this.metaData.TryGetValue(symbol, out var data))
            {
                data = new CalculationParameterMetaData();
                this.metaData.Add(symbol, data);
            }
            return data;
        }

        /// <summary>
        /// Copies the settings of all symbols of another collection into this one
        /// </summary>
        internal void CopyMetaData(CalculationParameterCollection source)
        {
            foreach (var entry in source.metaData)
                this.metaData[entry.Key] = new CalculationParameterMetaData(entry.Value);
        }

        /// <inheritdoc/>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (KeyValuePair<string, Parameter> entry in args.OldItems)
                    this.metaData.Remove(entry.Key);
            }
            else if (args.Action == NotifyCollectionChangedAction.Reset)
                this.metaData.Clear();

            base.OnCollectionChanged(args);
        }
    }
}
