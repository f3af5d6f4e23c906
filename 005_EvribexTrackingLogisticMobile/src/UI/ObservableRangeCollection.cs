/*
 * Appends a sequence to the collection with one round of notifications: one Count change, one
 * indexer change and a single CollectionChanged event, either an Add event carrying all new items
 * with their start index or a Reset when the caller asks for one.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    /// <summary>
    /// An ObservableCollection that adds many items with one change notification.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            // The input is copied first so it is enumerated only once, and an empty input returns
            // before any event is raised.
            var added = new List<T>(collection);
            if (added.Count == 0)
                return;
            // Items go straight into the protected Items list so the base class raises no per-item
            // events. Example: adding three items to a collection of five gives one Add event with
            // start index 5.
            CheckReentrancy();
            int startIndex = Count;
            foreach (T item in added)
                Items.Add(item);
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            if (notificationMode == NotifyCollectionChangedAction.Reset)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            else
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
        }
    }
}
