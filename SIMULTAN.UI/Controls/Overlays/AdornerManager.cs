using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

namespace SIMULTAN.UI.Controls.Overlays
{
    /// <summary>
    /// Shows one adorner at a time for a changing target (e.g. the drop target during drag and drop). The adorner is
    /// created when the target changes and updated while the target stays the same.
    /// </summary>
    public class AdornerManager
    {
        private AdornerLayer layer;
        private Func<object, object, Adorner> createAdorner;
        private Action<Adorner, object, object> updateAdorner;
        private UIElement owner;

        private Adorner currentAdorner = null;
        private object currentItem = null;
        private DispatcherOperation pendingRemove = null;

        /// <param name="layer">The layer the adorners are placed in</param>
        /// <param name="createAdorner">Creates the adorner for an item (arguments: item, data)</param>
        /// <param name="updateAdorner">Updates the adorner while the item stays the same (arguments: adorner, item, data). May be null</param>
        /// <param name="owner">The element the adorners belong to. The adorner is removed when it is unloaded. May be null</param>
        public AdornerManager(AdornerLayer layer, Func<object, object, Adorner> createAdorner, Action<Adorner, object, object> updateAdorner, UIElement owner = null)
        {
            this.layer = layer;
            this.createAdorner = createAdorner ?? throw new ArgumentNullException(nameof(createAdorner));
            this.updateAdorner = updateAdorner;
            this.owner = owner;

            if (owner is FrameworkElement fe)
                fe.Unloaded += (s, e) => this.Remove(false);
        }

        /// <summary>
        /// Shows the adorner for an item. A different item replaces the adorner, the same item updates it.
        /// A null item removes the adorner.
        /// </summary>
        /// <param name="item">The item to adorn</param>
        /// <param name="data">Additional data for the adorner</param>
        public virtual void Update(object item, object data)
        {
            this.CancelPendingRemove();

            if (item == null)
            {
                this.RemoveNow();
                return;
            }

            if (!object.Equals(item, this.currentItem) || this.currentAdorner == null)
            {
                this.RemoveNow();
                if (this.layer == null)
                    return;
                var adorner = this.createAdorner(item, data);
                if (adorner != null)
                {
                    this.layer.Add(adorner);
                    this.currentAdorner = adorner;
                    this.currentItem = item;
                }
            }
            else
            {
                this.updateAdorner?.Invoke(this.currentAdorner, item, data);
            }
        }

        /// <summary>
        /// Removes the adorner
        /// </summary>
        /// <param name="delayed">When true, the adorner is removed only when no <see cref="Update"/> follows right away
        /// (e.g. a drag leave event that is followed by the drag over event of a child element)</param>
        public void Remove(bool delayed)
        {
            if (!delayed)
            {
                this.CancelPendingRemove();
                this.RemoveNow();
                return;
            }

            if (this.pendingRemove == null)
            {
                var dispatcher = this.owner?.Dispatcher ?? Dispatcher.CurrentDispatcher;
                this.pendingRemove = dispatcher.BeginInvoke(new Action(() =>
                {
                    this.pendingRemove = null;
                    this.RemoveNow();
                }), DispatcherPriority.Background);
            }
        }

        private void CancelPendingRemove()
        {
            if (this.pendingRemove != null)
            {
                this.pendingRemove.Abort();
                this.pendingRemove = null;
            }
        }

        private void RemoveNow()
        {
            if (this.currentAdorner != null)
                this.layer?.Remove(this.currentAdorner);
            this.currentAdorner = null;
            this.currentItem = null;
        }
    }
}
