/*
 * A binary min-heap kept in a list, where the smallest value by Comparer sits at index 0. Each
 * stored PriorityHeapEntry carries its own Position, which every move updates through
 * AssignToPosition. This lets UpdateEntry find an entry in place after its Value has changed.
 * Enqueue appends at the end and sifts up. DequeueHeapEntry moves the last entry to the root and
 * sifts down.
 */
namespace Framework.Common.UnitConversion
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A simple priority queue in which the keys are the same type as the values.
    /// </summary>
    public class PriorityHeap<T>
    {
        #region Constructors

        /// <summary>
        /// The null comparer is replaced by Comparer&lt;T&gt;.Default in the capacity constructor.
        /// </summary>
        public PriorityHeap()
            : this((IComparer<T>) null)
        {
        }

        public PriorityHeap(IEnumerable<T> collection)
            : this(collection, null)
        {
        }

        public PriorityHeap(IEnumerable<T> collection, IComparer<T> comparer)
            : this(comparer)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            foreach (T item in collection)
            {
                this._heap.Add(new PriorityHeapEntry<T>(item));
            }

            if (this._heap.Count > 1)
            {
                // Bottom-up build that sifts down every parent from the last one back to the root;
                // with 6 items it starts at (5 >> 1) = 2.
                for (int i = (this._heap.Count - 1) >> 1; i >= 0; i--)
                {
                    this.DownHeap(i);
                }
            }
        }

        /// <summary>
        /// Capacity only presizes the list; the heap still grows past it.
        /// </summary>
        public PriorityHeap(int capacity, IComparer<T> comparer)
        {
            this.Comparer = comparer ?? Comparer<T>.Default;
            this._heap = new List<PriorityHeapEntry<T>>(capacity);
        }

        public PriorityHeap(IComparer<T> comparer)
            : this(10, comparer)
        {
        }

        #endregion Constructors

        #region Public Properties and Keywords

        public IComparer<T> Comparer { get; private set; }

        public int Capacity
        {
            get { return _heap.Capacity; }
            set { _heap.Capacity = value; }
        }

        public int Count
        {
            get { return _heap.Count; }
        }

        /// <summary>
        /// The caller keeps the returned entry so it can later pass it to UpdateEntry.
        /// </summary>
        public PriorityHeapEntry<T> Enqueue(T item)
        {
            PriorityHeapEntry<T> entry = new PriorityHeapEntry<T>(item);
            Enqueue(entry);
            return entry;
        }

        public void Enqueue(PriorityHeapEntry<T> item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            this._heap.Add(item);
            // Position is set so the slot is recorded before UpHeap places the entry at its final
            // index.
            item.Position = _heap.Count - 1;
            this.UpHeap(this._heap.Count - 1);
        }

        public T Dequeue()
        {
            return DequeueHeapEntry().Value;
        }

        public PriorityHeapEntry<T> DequeueHeapEntry()
        {
            // Both Dequeue and DequeueHeapEntry throw on an empty heap.
            if (this._heap.Count == 0)
            {
                throw new InvalidOperationException("Priority Queue is Empty");
            }

            PriorityHeapEntry<T> entryToReturn = this._heap[0];

            int iLastPosition = this._heap.Count - 1;
            // For [a,b,c], c is copied to index 0, giving [c,b,c]; removing index 2 leaves [c,b]
            // and DownHeap(0) reorders it. With one item the list becomes empty and DownHeap is
            // skipped.
            this.AssignToPosition(this._heap[iLastPosition], 0);
            this._heap.RemoveAt(iLastPosition);

            if (this._heap.Count > 0)
            {
                this.DownHeap(0);
            }

            return entryToReturn;
        }

        public T Peek()
        {
            return (PeekQueueEntry().Value);
        }

        public PriorityHeapEntry<T> PeekQueueEntry()
        {
            if (this._heap.Count == 0)
            {
                throw new InvalidOperationException("Priority Queue is Empty");
            }

            return (this._heap[0]);
        }

        /// <summary>
        /// Updates a heap entry whose value has changed so as to maintain the heap ordering.
        /// </summary>
        /// <param name="heapEntry">A heap entry that exists in this heap and whose value should be used
        /// to update order within the heap.</param>
        public void UpdateEntry(PriorityHeapEntry<T> heapEntry)
        {
            if (heapEntry == null)
            {
                throw new ArgumentNullException("heapEntry");
            }

            // DownHeap returns the entry's final index, and UpHeap continues from there. A value
            // that grew sinks and then stays put, while a value that shrank is left in place by
            // DownHeap and lifted by UpHeap. The entry must belong to this heap, since only its
            // Position is used to find it.
            UpHeap(DownHeap(heapEntry.Position));
        }

        public void Clear()
        {
            _heap.Clear();
        }

        #endregion Public Properties and Keywords

        #region Internal Properties and Keywords

        private readonly List<PriorityHeapEntry<T>> _heap;

        private void UpHeap(int index)
        {
            PriorityHeapEntry<T> item = this._heap[index];
            // Moves parents down into the hole and writes item once at the end; the strict < keeps
            // an equal key below its parent.
            while (index > 0)
            {
                int parentIndex = ParentIndex(index);
                if (this.Comparer.Compare(item.Value, this._heap[parentIndex].Value) < 0)
                {
                    this.AssignToPosition(this._heap[parentIndex], index);
                    index = parentIndex;
                }
                else
                {
                    break;
                }
            }
            this.AssignToPosition(item, index);
        }

        private int DownHeap(int index)
        {
            PriorityHeapEntry<T> item = this._heap[index];
            int heapSize = _heap.Count;
            int leftIndex = (index << 1) + 1;
            int rightIndex = leftIndex + 1;

            while (true)
            {
                // The right child wins only if strictly smaller. When leftIndex is already past
                // the end, betterIndex stays leftIndex and the next test fails, ending the loop.
                int betterIndex = (rightIndex < heapSize && this.Comparer.Compare(this._heap[rightIndex].Value, this._heap[leftIndex].Value) < 0) ? rightIndex : leftIndex;
                if (betterIndex < heapSize && Comparer.Compare(this._heap[betterIndex].Value, item.Value) < 0)
                {
                    this.AssignToPosition(this._heap[betterIndex], index);
                    index = betterIndex;
                    leftIndex = (index << 1) + 1;
                    rightIndex = leftIndex + 1;
                }
                else
                {
                    break;
                }
            }

            this.AssignToPosition(item, index);

            // The returned index is what UpdateEntry feeds to UpHeap.
            return index;
        }

        private void AssignToPosition(PriorityHeapEntry<T> item, int index)
        {
            this._heap[index] = item;
            item.Position = index;
        }


        private static int ParentIndex(int index)
        {
            // Parent of index i is (i-1)>>1, so indexes 5 and 6 both map to 2.
            return (index - 1) >> 1;
        }
        #endregion Internal Properties and Keywords
    }

    /// <summary>
    /// Position is written by the heap; after changing Value in place, call UpdateEntry so the
    /// ordering holds.
    /// </summary>
    public class PriorityHeapEntry<T>
    {
        public PriorityHeapEntry(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
        public int Position { get; set; }
    }
}
