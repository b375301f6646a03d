/*
 * Base for text blocks that show a value computed from a bound collection. Setting ItemsSource
 * calls SetupItemsSource. That method refreshes at once and, if the collection raises change
 * notifications, subscribes to it through CollectionChangedEventManager. Each later change runs
 * ItemsChanged and then the subclass's Refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Calteto.UI.Tools
{
    public abstract class AggregateTextBlock : TextBlock
    {
        #region ItemsSource

        public static readonly DependencyProperty ItemsSourceProperty =
              DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(AggregateTextBlock), new PropertyMetadata(
                      null, new PropertyChangedCallback(ItemsSourceChanged)));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        static void ItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is AggregateTextBlock atb)
                atb.SetupItemsSource();
        }

        protected virtual void SetupItemsSource()
        {
            Refresh();

            if (ItemsSource is INotifyCollectionChanged inc)
            {
                WatchCollection(inc);
            }
        }

        /// <summary>
        /// The collection currently subscribed to, kept so the next WatchCollection can unsubscribe
        /// it before subscribing another.
        /// </summary>
        INotifyCollectionChanged oldInc;

        void WatchCollection(INotifyCollectionChanged inc)
        {
            if (oldInc != null)
            {
                CollectionChangedEventManager.RemoveHandler(oldInc, Inc_CollectionChanged);
            }

            // CollectionChangedEventManager holds weak references, so the watched collection does
            // not keep this control alive.
            CollectionChangedEventManager.AddHandler(inc, Inc_CollectionChanged);

            oldInc = inc;
        }

        private void Inc_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // ItemsChanged runs first so a subclass can update its own state before Refresh
            // recomputes the text.
            ItemsChanged();
            Refresh();
        }

        protected virtual void ItemsChanged()
        {

        }

        public abstract void Refresh();

        #endregion

        public event Func<object, bool> Filter;

        /// <summary>
        /// With no handler every item passes; with several handlers, invoking the multicast
        /// delegate returns only the last handler's result.
        /// </summary>
        protected bool FilterItem(object obj) => Filter?.Invoke(obj) ?? true;

        System.IDisposable subscription;

        ~AggregateTextBlock()
        {
            subscription?.Dispose();
        }

        protected AggregateTextBlock()
        {

        }
    }
}
