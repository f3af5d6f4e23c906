// Stand-in for ObservableComputations: Ordering keeps a sorted copy of an observable collection up to date.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace ObservableComputations
{
    /// <summary>
    /// Keeps the computations it is given alive.
    /// </summary>
    public class OcConsumer
    {
        internal readonly List<object> Computings = new List<object>();
    }

    public abstract class CollectionComputing<T> : ObservableCollection<T>
    {
    }

    /// <summary>
    /// The source's items sorted by a key, re-sorted when the source or an item's properties change.
    /// </summary>
    public class Ordering<TSourceItem, TOrderingValue> : CollectionComputing<TSourceItem>
    {
        private readonly ObservableCollection<TSourceItem> source;
        private readonly Func<TSourceItem, TOrderingValue> key;

        /// <summary>
        /// Subscribes and sorts at once, while the ObservableComputations Ordering stays inactive
        /// until For attaches it to a consumer.
        /// </summary>
        public Ordering(ObservableCollection<TSourceItem> source, Expression<Func<TSourceItem, TOrderingValue>> orderingValueSelector)
        {
            this.source = source;
            key = orderingValueSelector.Compile();
            source.CollectionChanged += OnSourceChanged;
            foreach (var item in source) Watch(item, true);
            Resort();
        }

        private void OnSourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in e.OldItems?.Cast<TSourceItem>() ?? Enumerable.Empty<TSourceItem>()) Watch(item, false);
            foreach (var item in e.NewItems?.Cast<TSourceItem>() ?? Enumerable.Empty<TSourceItem>()) Watch(item, true);
            if (e.Action == NotifyCollectionChangedAction.Reset)
                foreach (var item in source) Watch(item, true);
            Resort();
        }

        private void Watch(TSourceItem item, bool on)
        {
            if (item is not INotifyPropertyChanged notifying) return;
            notifying.PropertyChanged -= OnItemChanged;
            if (on) notifying.PropertyChanged += OnItemChanged;
        }

        private void OnItemChanged(object sender, PropertyChangedEventArgs e) => Resort();

        private void Resort()
        {
            var sorted = source.OrderBy(key).ToList();
            if (sorted.SequenceEqual(this)) return;
            // Rebuilds the whole list, so observers see a reset and then one add per item, unlike
            // ObservableComputations, which turns each change into an insert, remove or move.
            ClearItems();
            foreach (var item in sorted) Add(item);
        }
    }

    public static class ExtensionMethods
    {
        public static Ordering<TSourceItem, TOrderingValue> Ordering<TSourceItem, TOrderingValue>(
            this ObservableCollection<TSourceItem> source, Expression<Func<TSourceItem, TOrderingValue>> orderingValueSelector) =>
            new Ordering<TSourceItem, TOrderingValue>(source, orderingValueSelector);

        public static TComputing For<TComputing>(this TComputing computing, OcConsumer consumer)
        {
            consumer.Computings.Add(computing);
            return computing;
        }
    }
}
