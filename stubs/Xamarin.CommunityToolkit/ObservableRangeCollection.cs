// Stand-in for the Xamarin.CommunityToolkit package, which NuGet does not serve here:
// ObservableRangeCollection<T>, an ObservableCollection<T> that adds or replaces many items
// with a single change notification.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>
    /// An observable collection that adds or replaces a range of items and then raises one
    /// collection change notification for the whole range.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Appends the items to the end. With <see cref="NotifyCollectionChangedAction.Reset"/>
        /// one Reset notification is raised; otherwise one Add notification carries the new items
        /// and the index of the first of them. Nothing is raised when there is nothing to add.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            CheckReentrancy();

            int startIndex = Count;
            var added = new List<T>(collection);
            foreach (var item in added)
            {
                Items.Add(item);
            }

            if (added.Count == 0)
                return;

            if (notificationMode == NotifyCollectionChangedAction.Reset)
            {
                RaiseReset();
                return;
            }

            RaiseCountAndIndexerChanged();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, startIndex));
        }

        /// <summary>
        /// Clears the collection, fills it with the given items and raises one Reset notification.
        /// </summary>
        public void ReplaceRange(IEnumerable<T> collection)
        {
            CheckReentrancy();

            Items.Clear();
            foreach (var item in collection)
            {
                Items.Add(item);
            }

            RaiseReset();
        }

        private void RaiseReset()
        {
            RaiseCountAndIndexerChanged();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void RaiseCountAndIndexerChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }
    }
}
