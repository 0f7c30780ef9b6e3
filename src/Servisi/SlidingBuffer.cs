/*
 * Keeps a bounded, thread-shared window of the latest items: Add enqueues, then drops the oldest
 * once the count passes the capacity, while enumeration walks an array copied under the same lock.
 */
using System.Collections;

namespace FiskalniPrevoditelj.Servisi
{
    /// <summary>
    /// Keeps the newest <c>capacity</c> items. Added to from the engine's thread while the page reads it.
    /// </summary>
    public class SlidingBuffer<T> : IEnumerable<T>
    {
        private readonly Queue<T> _stavke = new Queue<T>();
        private readonly int _capacity;

        public SlidingBuffer(int capacity)
        {
            _capacity = capacity;
        }

        public void Add(T item)
        {
            lock (_stavke)
            {
                _stavke.Enqueue(item);
                // With capacity 3, the fourth Add raises the count to 4, so the first item is
                // dequeued.
                if (_stavke.Count > _capacity)
                {
                    _stavke.Dequeue();
                }
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_stavke)
            {
                // Copying under the lock lets callers enumerate after the lock is released while
                // Add keeps changing the queue.
                return ((IEnumerable<T>)_stavke.ToArray()).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
