/*
 * A bounded first-in-first-out queue over ConcurrentQueue: when it is full, Enqueue drops the
 * oldest items to make room instead of refusing the new one. It raises CollectionChanged and
 * PropertyChanged so a WPF view can bind to it. Enqueue and TryDequeue post their notices to the
 * application dispatcher with BeginInvoke, so handlers run later on the UI thread and read the
 * Count of that moment, while Clear raises its notices at once on the calling thread. Only Enqueue
 * takes the lock.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IRwin.Tools
{
    public class LimitedQueue<T>: 
                            IProducerConsumerCollection<T>, 
                            IReadOnlyCollection<T>, 
                            ICollection, 
                            INotifyPropertyChanged, 
                            INotifyCollectionChanged
    {
        private readonly ConcurrentQueue<T> _queue;
        public int Capacity { get; }
        public string Name { get; }
        public int Count => _queue.Count;
        bool ICollection.IsSynchronized => ((ICollection) _queue).IsSynchronized;
        object ICollection.SyncRoot => ((ICollection) _queue).SyncRoot;
        public bool IsEmpty => _queue.IsEmpty;

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public LimitedQueue(int capacity)
        {
            if (capacity <= 0)
                throw new System.ArgumentException($"The capacity specified '{capacity}' is not valid.", nameof(capacity));
            
            // The list is empty, so the queue starts empty; the list's capacity does not bound the
            // queue, which only Enqueue keeps within Capacity.
            _queue = new ConcurrentQueue<T>(new List<T>(capacity));
            Capacity = capacity;
        }

        public LimitedQueue(int capacity, string name) : this(capacity)
        {
            Name = name;
        }

        public LimitedQueue(int capacity, IEnumerable<T> collection)
        {
            // A collection of exactly capacity items is accepted; one more throws, with both
            // values in the exception's Data. The collection is enumerated twice, once to count it
            // and once to copy it.
            if(collection.Count() >  capacity)
                throw new ArgumentOutOfRangeException("collection", "Provided collection has more items then provided capacity.")
                {
                    Data = { {"Collection", collection}, {"Capacity", capacity} }
                };

            _queue = new ConcurrentQueue<T>(collection);
            Capacity = capacity;
        }

        public void CopyTo(T[] array, int index) => _queue.CopyTo(array, index);
        void ICollection.CopyTo(Array array, int index) => ((ICollection)_queue).CopyTo(array, index);

        public void Enqueue(T item)
        {
            LinkedList<T> removedItems = new LinkedList<T>();
            // Producers take turns, so together they never fill the queue past Capacity.
            lock (_queue)
            {
                // Example: with Capacity 3 holding a, b, c, enqueuing d finds 3 + 1 > 3 and drops
                // a, then finds 2 + 1 = 3 and stops, leaving b, c, d.
                while ((_queue.Count + 1) > Capacity)
                {
                    if (_queue.TryDequeue(out T result))
                    {
                        // AddFirst keeps the dropped items newest first, the order that the index
                        // count-down in NotifyCollectionItemRemoved relies on.
                        removedItems.AddFirst(result);
                        continue;
                    }
                    // Another thread emptied the queue between the count check and the dequeue,
                    // which leaves room for the item.
                    break;
                }

                _queue.Enqueue(item);
            }

            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                // Dropping one item to add one leaves the count as it was, so Count is announced
                // only when nothing was dropped.
                if (removedItems.Count > 0)
                {
                    NotifyCollectionItemRemoved(removedItems);
                }
                else
                {
                    NotifyPropertyChanged(nameof(Count));
                }

                // A count of one at dispatch time is taken to mean the queue has just stopped
                // being empty.
                if (Count == 1)
                    NotifyPropertyChanged(nameof(IsEmpty));

                NotifyCollectionItemAdded(item);
            }));
        }

        /// <summary>
        /// An empty queue yields default(T), which a caller cannot tell apart from a queued
        /// default; use TryDequeue to know.
        /// </summary>
        public T Dequeue()
        {
            TryDequeue(out T result);
            return result;
        }

        /// <summary>
        /// Items are drained one by one, then a single Reset stands in for per-item Remove notices.
        /// </summary>
        public void Clear()
        {
            if(!IsEmpty)
            {
                while (_queue.TryDequeue(out T result)) { };

                NotifyCollectionReset();
                NotifyPropertyChanged(nameof(Count));
                NotifyPropertyChanged(nameof(IsEmpty));
            }
        }

        public IEnumerator<T> GetEnumerator() => _queue.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public T[] ToArray() => _queue.ToArray();

        /// <summary>
        /// Always true, since Enqueue makes room by dropping old items rather than refusing.
        /// </summary>
        public bool TryAdd(T item)
        {
            Enqueue(item);
            return true;
        }

        bool IProducerConsumerCollection<T>.TryTake(out T item) => TryDequeue(out item);

        /// <summary>
        /// Whether an item was taken is the queue's answer, not a test of the item, since a value
        /// type's default or a null can be a queued item.
        /// </summary>
        public bool TryDequeue(out T result)
        {
            if (_queue.TryDequeue(out result))
            {
                // An out parameter cannot be captured by a lambda, so the item is copied to a
                // local for the posted notice.
                T removed = result;
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                    NotifyCollectionItemRemoved(removed);

                    if (Count == 0)
                        NotifyPropertyChanged(nameof(IsEmpty));

                    NotifyPropertyChanged(nameof(Count));
                }));

                return true;
            }
            return false;
        }
        public bool TryPeek(out T result) => _queue.TryPeek(out result);

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void NotifyCollectionItemRemoved(T removedItem)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem));
        }

        /// <summary>
        /// One notice per dropped item at its place in the queue: the oldest were at the front and
        /// removedItems holds them newest first, so the last one is at index 0.
        /// </summary>
        private void NotifyCollectionItemRemoved(ICollection<T> removedItems)
        {
            // Example: dropping a then b gives removedItems b, a; index starts at 2, so b is
            // reported at 1 and a at 0.
            int index = removedItems.Count;
            foreach (T removedItem in removedItems)
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem, --index));
        }

        private void NotifyCollectionReset()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void NotifyCollectionItemAdded(T addedItem)
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItem));
        }
    }
}
