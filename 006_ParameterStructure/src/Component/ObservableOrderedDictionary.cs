using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace ParameterStructure.Component
{
    /// <summary>
    /// A dictionary that keeps its entries in the order in which they were added and reports every change.
    /// CollectionChanged carries <see cref="KeyValuePair{TKey, TValue}"/> items: Add and Remove for added and removed
    /// keys, Replace (old and new pair) when the value of an existing key is set, Reset for <see cref="Clear"/>.
    /// </summary>
    public class ObservableOrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>,
        INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly List<TKey> order = new List<TKey>();
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

        /// <inheritdoc/>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes an empty dictionary
        /// </summary>
        public ObservableOrderedDictionary() { }

        /// <summary>
        /// Initializes the dictionary with the entries of another dictionary (in its enumeration order)
        /// </summary>
        /// <param name="source">The entries to copy</param>
        public ObservableOrderedDictionary(IEnumerable<KeyValuePair<TKey, TValue>> source)
        {
            foreach (var entry in source)
            {
                this.order.Add(entry.Key);
                this.values.Add(entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Gets or sets the value of a key. Setting a new key adds it at the end, setting an existing key replaces its value.
        /// </summary>
        public TValue this[TKey key]
        {
            get { return this.values[key]; }
            set
            {
                if (this.values.TryGetValue(key, out var old))
                {
                    this.values[key] = value;
                    int index = this.order.IndexOf(key);
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, old), index));
                    this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
                }
                else
                    this.Add(key, value);
            }
        }

        /// <summary>
        /// The keys in the order of insertion
        /// </summary>
        public ICollection<TKey> Keys { get { return this.order.AsReadOnly(); } }

        /// <summary>
        /// The values in the order of insertion
        /// </summary>
        public ICollection<TValue> Values { get { return this.order.Select(x => this.values[x]).ToList().AsReadOnly(); } }

        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => this.Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => this.Values;

        /// <inheritdoc/>
        public int Count { get { return this.order.Count; } }

        /// <inheritdoc/>
        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Adds an entry at the end
        /// </summary>
        /// <exception cref="ArgumentException">The key exists already</exception>
        public void Add(TKey key, TValue value)
        {
            this.values.Add(key, value);
            this.order.Add(key);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                new KeyValuePair<TKey, TValue>(key, value), this.order.Count - 1));
            this.OnCountChanged();
        }

        /// <inheritdoc/>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            this.Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removes all entries (raises Reset)
        /// </summary>
        public void Clear()
        {
            this.values.Clear();
            this.order.Clear();
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            this.OnCountChanged();
        }

        /// <inheritdoc/>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return this.values.TryGetValue(item.Key, out var v) && EqualityComparer<TValue>.Default.Equals(v, item.Value);
        }

        /// <inheritdoc/>
        public bool ContainsKey(TKey key)
        {
            return this.values.ContainsKey(key);
        }

        /// <inheritdoc/>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach (var entry in this)
                array[arrayIndex++] = entry;
        }

        /// <inheritdoc/>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // A snapshot, so handlers may change the dictionary while a caller enumerates it
            return this.order.Select(x => new KeyValuePair<TKey, TValue>(x, this.values[x])).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Removes a key
        /// </summary>
        /// <returns>True when the key existed</returns>
        public bool Remove(TKey key)
        {
            if (this.values.TryGetValue(key, out var value))
            {
                int index = this.order.IndexOf(key);
                this.order.RemoveAt(index);
                this.values.Remove(key);
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                    new KeyValuePair<TKey, TValue>(key, value), index));
                this.OnCountChanged();
                return true;
            }
            return false;
        }

        /// <inheritdoc/>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (this.Contains(item))
                return this.Remove(item.Key);
            return false;
        }

        /// <inheritdoc/>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return this.values.TryGetValue(key, out value);
        }

        /// <summary>
        /// Raises CollectionChanged
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            this.CollectionChanged?.Invoke(this, args);
        }

        private void OnCountChanged()
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
