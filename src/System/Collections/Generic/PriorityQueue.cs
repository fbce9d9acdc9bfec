/*
 * Keeps items in a list sorted by priority, so the front is always the next to leave. Enqueue
 * scans back from the end to find its slot and inserts there. Dequeue removes the front. Both are
 * linear in the count.
 */
namespace System.Collections.Generic
{
    /// <summary>
    /// A queue that hands out the value with the lowest priority first; equal priorities leave in
    /// the order they came in.
    /// </summary>
    public class PriorityQueue<TValue, TPriority> where TPriority : IComparable<TPriority>
    {
        private readonly List<PriorityQueueItem<TValue, TPriority>> items = new List<PriorityQueueItem<TValue, TPriority>>();

        public int Count
        {
            get { return items.Count; }
        }

        public void Enqueue(TValue value, TPriority priority)
        {
            int index = items.Count;
            // Only strictly greater priorities are stepped over, so a new item lands after equal
            // ones: with [1,3,3], a 3 goes to index 3 and a 2 to index 1.
            while (index > 0 && items[index - 1].Priority.CompareTo(priority) > 0)
                index--;
            items.Insert(index, new PriorityQueueItem<TValue, TPriority>(value, priority));
        }

        public PriorityQueueItem<TValue, TPriority> Peek()
        {
            // Dequeue calls Peek, so both throw on an empty queue.
            if (items.Count == 0)
                throw new InvalidOperationException("The queue is empty.");
            return items[0];
        }

        public TValue Dequeue()
        {
            var item = Peek();
            items.RemoveAt(0);
            return item.Value;
        }

        public bool Contains(TValue value)
        {
            return items.FindIndex(i => EqualityComparer<TValue>.Default.Equals(i.Value, value)) >= 0;
        }

        public bool Remove(TValue value)
        {
            // Removes only the first match under default equality, so a value queued twice stays
            // in once.
            int index = items.FindIndex(i => EqualityComparer<TValue>.Default.Equals(i.Value, value));
            if (index < 0)
                return false;
            items.RemoveAt(index);
            return true;
        }
    }
}
