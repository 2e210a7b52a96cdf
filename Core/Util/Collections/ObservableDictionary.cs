using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace SIMULTAN.Util.Collections
{
    /// <summary>
    /// A dictionary that keeps its entries in the order in which they were added and reports its changes. Entries are
    /// reported as <see cref="KeyValuePair{TKey, TValue}"/> items with their index: Add for new keys (at the end), Replace
    /// (new and old pair) when the value of a key is set, Remove for removed keys and Reset when the dictionary is cleared.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>,
        INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly List<TKey> order = new List<TKey>();
        private readonly Dictionary<TKey, TValue> values = new Dictionary<TKey, TValue>();

        /// <inheritdoc/>
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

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
                    this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, old), this.order.IndexOf(key)));
                    this.OnPropertyChanged("Item[]");
                    this.OnPropertyChanged(nameof(Values));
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
        /// Removes a key
        /// </summary>
        /// <returns>True when the key existed</returns>
        public bool Remove(TKey key)
        {
            if (!this.values.TryGetValue(key, out var value))
                return false;

            int index = this.order.IndexOf(key);
            this.order.RemoveAt(index);
            this.values.Remove(key);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                new KeyValuePair<TKey, TValue>(key, value), index));
            this.OnCountChanged();
            return true;
        }

        /// <inheritdoc/>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return this.Contains(item) && this.Remove(item.Key);
        }

        /// <summary>
        /// Removes all entries (raises Reset; nothing happens when the dictionary is empty)
        /// </summary>
        public void Clear()
        {
            if (this.order.Count == 0)
                return;

            this.values.Clear();
            this.order.Clear();
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            this.OnCountChanged();
        }

        /// <inheritdoc/>
        public bool ContainsKey(TKey key)
        {
            return this.values.ContainsKey(key);
        }

        /// <inheritdoc/>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return this.values.TryGetValue(item.Key, out var v) && EqualityComparer<TValue>.Default.Equals(v, item.Value);
        }

        /// <inheritdoc/>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return this.values.TryGetValue(key, out value);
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
        /// Raises CollectionChanged
        /// </summary>
        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            this.CollectionChanged?.Invoke(this, args);
        }

        private void OnCountChanged()
        {
            this.OnPropertyChanged(nameof(Count));
            this.OnPropertyChanged("Item[]");
            this.OnPropertyChanged(nameof(Keys));
            this.OnPropertyChanged(nameof(Values));
        }

        private void OnPropertyChanged(string name)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
