/*
 * Keeps a list of distinct items in sorted order and re-sorts it whenever an item is added or
 * raises PropertyChanged. Every change is announced as a Reset collection change rather than an
 * index-based add or remove, because a re-sort can move any item. The set subscribes to each item
 * it holds and unsubscribes on Remove and Clear. It also forwards item property changes as its own
 * PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Common
{
    /// <summary>
    /// Sorted collection of elements with no duplicate
    /// </summary>
    public class CObservableSortedSet<T> : ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged where T : INotifyPropertyChanged, IComparable
    {
        /// <summary>
        /// Backing list, kept sorted by each item's IComparable order after every mutation the set
        /// observes.
        /// </summary>
        List<T> _innerCollection;

        public CObservableSortedSet()
        {
            _innerCollection = new List<T>();
        }

        #region ienumerator implementation

        public IEnumerator<T> GetEnumerator()
        {
            return _innerCollection.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion ienumerator implementation

        public void Add(T item)
        {
            // Duplicates are detected with the item's Equals, so adding an equal item is ignored
            // and raises no event.
            if (_innerCollection.Contains(item))
            {
                return;
            }

            _innerCollection.Add(item);
            // Full re-sort of the list. List.Sort is not stable, so items that compare as equal
            // may swap places.
            _innerCollection.Sort();

            item.PropertyChanged += item_PropertyChanged;

            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public bool Remove(T item)
        {
            var result = _innerCollection.Remove(item);

            if (result)
            {
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }

                item.PropertyChanged -= item_PropertyChanged;
            }

            return result;
        }

        /// <summary>
        /// Runs when any held item changes a property, since the change may alter its sort key. The
        /// forwarded PropertyChanged carries the set as sender and the item's original event args.
        /// </summary>
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _innerCollection.Sort();

            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }

            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public void Clear()
        {
            // Unsubscribes every item before emptying the list, so cleared items no longer trigger
            // re-sorts.
            foreach (T item in _innerCollection)
                item.PropertyChanged -= item_PropertyChanged;
            _innerCollection.Clear();

            if (CollectionChanged != null)
            {
                CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        public bool Contains(T item)
        {
            return _innerCollection.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _innerCollection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _innerCollection.Count; }
        }

        public bool IsReadOnly
        {
            get { return ((ICollection<T>)_innerCollection).IsReadOnly; }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
