/*
 * Keeps one Queue<T> behind a private lock object that Count, Clear, Enqueue and Dequeue each
 * take, so each call runs whole against the others. A Count read before Dequeue stays true only if
 * no other thread dequeues in between.
 */
using PrileNia.VRHub.Client.Utilities.Collections;
using System.Collections.Generic;

namespace PrileNia.VRHub.Client.Utilities.Concurrent
{
    /// <summary>
    /// Thread-safe FIFO queue that never waits: Dequeue on an empty queue throws
    /// InvalidOperationException, so callers check Count first.
    /// </summary>
    public class SynchronizedQueue<T> : IQueue<T>
    {
        private readonly object sync = new object();
        private readonly Queue<T> queue = new Queue<T>();

        public int Count
        {
            get
            {
                lock (sync)
                {
                    return queue.Count;
                }
            }
        }

        public void Clear()
        {
            lock (sync)
            {
                queue.Clear();
            }
        }

        /// <summary>
        /// Unlike BlockingQueue, this pulses nothing, because no method here waits on sync.
        /// </summary>
        public void Enqueue(T item)
        {
            lock (sync)
            {
                queue.Enqueue(item);
            }
        }

        public T Dequeue()
        {
            lock (sync)
            {
                return queue.Dequeue();
            }
        }
    }
}
