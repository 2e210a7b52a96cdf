// Stand-in for the outside ribbon library Fluent: keeps a list in step with an observable collection (tabs into the
// ribbon's items, groups into the tab's panel).
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Fluent
{
    internal static class CollectionMirror
    {
        /// <summary>
        /// Copies every change of <paramref name="source"/> into <paramref name="target"/>, which starts empty.
        /// </summary>
        public static void Mirror<T>(ObservableCollection<T> source, IList target)
        {
            source.CollectionChanged += (s, e) =>
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        for (int i = 0; i < e.NewItems.Count; i++)
                            target.Insert(e.NewStartingIndex + i, e.NewItems[i]);
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        foreach (var item in e.OldItems)
                            target.Remove(item);
                        break;
                    default:
                        // Replace, Move and Reset: copy the whole collection again
                        target.Clear();
                        foreach (var item in source)
                            target.Add(item);
                        break;
                }
            };
        }
    }
}
