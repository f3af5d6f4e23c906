/*
 * Mirrors a source collection into a list group that shows its items only while expanded. Setting
 * IsExpanded or AllItems, or any change inside the current AllItems, triggers UpdateChildItems.
 * That method clears the group when collapsed and resynchronises it from AllItems when expanded.
 * SetProperty is the single path that stores these values and raises PropertyChanged, so a resync
 * runs only when a value actually changes.
 */
using Evribex.Tracking.Logistic.Mobile.UI;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    /// <summary>Generic observable collection class implementing grouping in lists for Xamarin.Forms.ListView.
    /// </summary>
    /// <typeparam name="TChildItem">Child item type.</typeparam>
    public class ListViewGroup<TChildItem>
    : ObservableRangeCollection<TChildItem>, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Source of truth for the group's contents; the group itself holds only the currently
        /// visible subset.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<TChildItem>
            allItems;
        private bool isExpanded;


        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                if (SetProperty(ref isExpanded, value))
                {
                    UpdateChildItems();
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<TChildItem>
            AllItems
        {
            get => allItems;
            // The old collection is captured first so its CollectionChanged handler can be
            // detached after the swap, leaving only the new collection subscribed.
            set
            {
                var oldValue = allItems;

                if (SetProperty(ref allItems, value))
                {
                    UpdateChildItems();

                    if (oldValue != null)
                    {
                        oldValue.CollectionChanged -= AllItems_CollectionChanged;
                    }
                    if (AllItems != null)
                    {
                        AllItems.CollectionChanged += AllItems_CollectionChanged;
                    }
                }
            }
        }

        private void AllItems_CollectionChanged(
            object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateChildItems();
        }

        /// <summary>
        /// The field defaults to false, so this assignment always passes SetProperty's equality
        /// check; with AllItems still null the resync adds nothing.
        /// </summary>
        public ListViewGroup()
        {
            IsExpanded = true;
        }

        private void UpdateChildItems()
        {
            if (!IsExpanded && Count > 0)
            {
                Clear();
            }

            if (IsExpanded && AllItems != null)
            {
                // Except is a set operation, so duplicates in AllItems are added only once, and
                // new items are appended after existing ones rather than placed in source order.
                var childItemsToAdd = this.allItems.Except(this).ToList();
                // Passes Reset when more than one item is added and Add otherwise. For example,
                // with AllItems [a,b,c] and the group holding [b,d], a and c are added with Reset,
                // then d is removed, leaving [b,a,c].
                this.AddRange(
                    childItemsToAdd,
                    childItemsToAdd.Count
                        > 1
                        ? System
                          .Collections
                          .Specialized
                          .NotifyCollectionChangedAction
                          .Reset
                        : System
                          .Collections
                          .Specialized
                          .NotifyCollectionChangedAction
                          .Add);

                // Computed after the additions, so it removes exactly the items no longer present
                // in AllItems.
                var childItemsToRemove = this.Except(this.allItems).ToList();

                foreach (TChildItem item in childItemsToRemove)
                {
                    this.Remove(item);
                }
            }
        }

        /// <summary>Eventhandler for property changes.</summary>
        protected override event
            System
            .ComponentModel
            .PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises the PropertyChanged event for current member.</summary>
        /// <param name="propertyName">Not applicable.</param>
        protected void RaiseCurrentPropertyChanged(
            [System
             .Runtime
             .CompilerServices
             .CallerMemberName] string propertyName = null )
        {
            // The compiler fills the name from the calling member, so it is null only when a
            // caller passes null explicitly.
            if (propertyName != null)
            {
                RaisePropertyChanged(propertyName);
            }
        }

        /// <summary>Raises the PropertyChanged event.</summary>
        /// <param name="propertyName">Name of the property to monitor.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            this
                .PropertyChanged?
                .Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Raises the PropertyChanged event.</summary>
        /// <param name="backingStore">Back store field.</param>
        /// <param name="value">New value for the back store field.</param>
        /// <param name="propertyName">Not applicable.</param>
        /// <param name="onChanged">Not applicable.</param>
        /// <param name="validateValue">Not applicable.</param>
        protected virtual bool SetProperty<T>(
            ref T backingStore,
            T value,
            [System.Runtime.CompilerServices.CallerMemberName] string
                propertyName = "",
            System.Action onChanged = null,
            System.Func<T, T, bool> validateValue = null)
        {
            // Returning false here means an unchanged value neither runs onChanged nor notifies,
            // which keeps the setters from resyncing needlessly.
            if (System
                .Collections
                .Generic
                .EqualityComparer<T>
                .Default.Equals(backingStore, value))
            {
                return false;
            }

            // The validator sees the old and new values and can veto the change, leaving the field
            // untouched.
            if (validateValue != null && !validateValue(backingStore, value))
            {
                return false;
            }

            backingStore = value;

            // The callback runs after the field is stored but before PropertyChanged is raised.
            if (onChanged != null)
            {
                onChanged();
            }

            RaisePropertyChanged(propertyName);

            return true;
        }
    }
}
