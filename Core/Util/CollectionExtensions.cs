using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace SIMULTAN.Util
{
    /// <summary>
    /// Helper methods for enumerables and collections
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Runs an action for each element of a sequence
        /// </summary>
        /// <param name="source">The sequence</param>
        /// <param name="action">The action to run for each element</param>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// Adds all elements of a sequence to a collection
        /// </summary>
        /// <param name="collection">The collection to add to</param>
        /// <param name="items">The elements to add</param>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            if (items == null)
                throw new ArgumentNullException(nameof(items));

            // The items are copied first, so adding a collection's own content does not break the enumeration
            foreach (var item in items.ToList())
                collection.Add(item);
        }

        /// <summary>
        /// Removes the first element that matches a predicate
        /// </summary>
        /// <param name="predicate">The condition</param>
        /// <returns>True when an element was removed</returns>
        public static bool RemoveFirst<T>(this IList<T> list, Predicate<T> predicate)
        {
            return RemoveFirst(list, predicate, out _);
        }

        /// <summary>
        /// Removes the first element that matches a predicate
        /// </summary>
        /// <param name="predicate">The condition</param>
        /// <param name="removed">The removed element, or the default value when none matched</param>
        /// <returns>True when an element was removed</returns>
        public static bool RemoveFirst<T>(this IList<T> list, Predicate<T> predicate, out T removed)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            for (int i = 0; i < list.Count; i++)
            {
                if (predicate(list[i]))
                {
                    removed = list[i];
                    list.RemoveAt(i);
                    return true;
                }
            }
            removed = default(T);
            return false;
        }

        /// <summary>
        /// Removes all elements that match a predicate
        /// </summary>
        /// <param name="predicate">The condition</param>
        public static int RemoveWhere<T>(this IList<T> list, Predicate<T> predicate)
        {
            return RemoveWhere(list, predicate, null);
        }

        /// <summary>
        /// Removes all elements that match a predicate and hands each removed element to an action
        /// </summary>
        /// <param name="predicate">The condition</param>
        /// <param name="onRemoved">Called for each element after it was removed. May be null</param>
        public static int RemoveWhere<T>(this IList<T> list, Predicate<T> predicate, Action<T> onRemoved)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            int removed = 0;
            // Backwards, so the indices of the elements still to check do not change
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    var item = list[i];
                    list.RemoveAt(i);
                    removed++;
                    onRemoved?.Invoke(item);
                }
            }
            return removed;
        }

        /// <summary>
        /// Returns the index of the first element that matches a predicate
        /// </summary>
        /// <param name="predicate">The condition</param>
        /// <returns>The index, or -1 when no element matches</returns>
        public static int FindIndex<T>(this IList<T> list, Predicate<T> predicate)
        {
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            for (int i = 0; i < list.Count; i++)
                if (predicate(list[i]))
                    return i;
            return -1;
        }

        /// <summary>
        /// Finds the element with the smallest key
        /// </summary>
        /// <param name="source">The sequence. May not be empty</param>
        /// <param name="selector">Returns the key of an element</param>
        /// <returns>The element, its key and its index. The first one wins when several keys are equal</returns>
        public static (T, TKey, int) ArgMin<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector) where TKey : IComparable<TKey>
        {
            return ArgBest(source, selector, -1);
        }

        /// <summary>
        /// Finds the element with the largest key
        /// </summary>
        /// <param name="source">The sequence. May not be empty</param>
        /// <param name="selector">Returns the key of an element</param>
        /// <returns>The element, its key and its index. The first one wins when several keys are equal</returns>
        public static (T, TKey, int) ArgMax<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector) where TKey : IComparable<TKey>
        {
            return ArgBest(source, selector, 1);
        }

        private static (T, TKey, int) ArgBest<T, TKey>(IEnumerable<T> source, Func<T, TKey> selector, int sign) where TKey : IComparable<TKey>
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (selector == null)
                throw new ArgumentNullException(nameof(selector));

            bool found = false;
            (T, TKey, int) best = (default(T), default(TKey), -1);
            int index = 0;
            foreach (var item in source)
            {
                var key = selector(item);
                if (!found || Math.Sign(key.CompareTo(best.Item2)) == sign)
                {
                    best = (item, key, index);
                    found = true;
                }
                index++;
            }

            if (!found)
                throw new InvalidOperationException("The sequence contains no elements");
            return best;
        }

        /// <summary>
        /// Copies a sequence into a new <see cref="ObservableCollection{T}"/>
        /// </summary>
        /// <param name="source">The sequence</param>
        /// <returns>A new collection holding the elements in order</returns>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            return new ObservableCollection<T>(source);
        }

        /// <summary>
        /// Mirrors a change of a model collection into a collection of view models.
        /// Added models get a new view model from <paramref name="createViewModel"/>. For removed models the view model
        /// that holds the model in one of its public properties is removed. A reset clears the view models.
        /// </summary>
        /// <param name="e">The change of the model collection</param>
        /// <param name="createViewModel">Creates the view model for a model</param>
        public static void HandleCollectionChanged<TSource, TViewModel>(this NotifyCollectionChangedEventArgs e, IList<TViewModel> viewModels,
            Func<TSource, TViewModel> createViewModel)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));
            if (viewModels == null)
                throw new ArgumentNullException(nameof(viewModels));
            if (createViewModel == null)
                throw new ArgumentNullException(nameof(createViewModel));

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (TSource item in e.NewItems)
                        viewModels.Add(createViewModel(item));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (TSource item in e.OldItems)
                        RemoveViewModelOf(viewModels, item);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    foreach (TSource item in e.OldItems)
                        RemoveViewModelOf(viewModels, item);
                    foreach (TSource item in e.NewItems)
                        viewModels.Add(createViewModel(item));
                    break;
                case NotifyCollectionChangedAction.Reset:
                    viewModels.Clear();
                    break;
                case NotifyCollectionChangedAction.Move:
                    // The view models have no order of their own
                    break;
            }
        }

        /// <summary>
        /// Mirrors a change of a model collection into a collection of view models, like
        /// <see cref="HandleCollectionChanged{TSource, TViewModel}(NotifyCollectionChangedEventArgs, IList{TViewModel}, Func{TSource, TViewModel})"/>,
        /// for callers that do not name the type of the models: <paramref name="createViewModel"/> receives each model as dynamic.
        /// </summary>
        /// <param name="e">The change of the model collection</param>
        /// <param name="createViewModel">Creates the view model for a model</param>
        public static void HandleCollectionChanged<TViewModel>(this NotifyCollectionChangedEventArgs e, IList<TViewModel> viewModels,
            Func<dynamic, TViewModel> createViewModel)
        {
            HandleCollectionChanged<object, TViewModel>(e, viewModels, x => createViewModel(x));
        }

        /// <summary>
        /// Returns the first element that matches a predicate
        /// </summary>
        /// <param name="source">The sequence</param>
        /// <param name="predicate">The condition</param>
        /// <param name="result">The first matching element, or the default value when none matches</param>
        public static bool TryFirstOrDefault<T>(this IEnumerable<T> source, Func<T, bool> predicate, out T result)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (predicate == null)
                throw new ArgumentNullException(nameof(predicate));

            foreach (var item in source)
            {
                if (predicate(item))
                {
                    result = item;
                    return true;
                }
            }
            result = default(T);
            return false;
        }

        private static void RemoveViewModelOf<TSource, TViewModel>(IList<TViewModel> viewModels, TSource item)
        {
            if (item == null)
                return;

            // The view model of a model is the one that holds the model in one of its public properties
            var itemType = item.GetType();
            var modelProperties = typeof(TViewModel).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.PropertyType.IsAssignableFrom(itemType))
                .ToList();

            viewModels.RemoveFirst(vm => vm != null && modelProperties.Any(p => object.Equals(p.GetValue(vm), item)));
        }
    }
}
