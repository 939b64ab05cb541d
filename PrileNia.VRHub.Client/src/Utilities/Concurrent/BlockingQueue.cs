using PrileNia.VRHub.Client.Utilities.Collections;
using System;
using System.Collections.Generic;

namespace PrileNia.VRHub.Client.Utilities.Concurrent
{
    /// <summary>
    /// Thread-safe FIFO queue whose Dequeue waits for an item. Null items are allowed; callers use
    /// them as stop markers. Monitor is written in full because the namespace
    /// PrileNia.VRHub.Client.Monitor hides System.Threading.Monitor here.
    /// </summary>
    public class BlockingQueue<T> : IQueue<T>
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

        public void Enqueue(T item)
        {
            lock (sync)
            {
                queue.Enqueue(item);
                System.Threading.Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Waits until an item is available.
        /// </summary>
        public T Dequeue()
        {
            lock (sync)
            {
                while (queue.Count == 0)
                {
                    System.Threading.Monitor.Wait(sync);
                }
                return queue.Dequeue();
            }
        }

        /// <summary>
        /// Waits at most timeoutInSec seconds and returns default(T) (null, false, 0) when no item
        /// arrived in time.
        /// </summary>
        public T Dequeue(double timeoutInSec)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(timeoutInSec);
            lock (sync)
            {
                while (queue.Count == 0)
                {
                    TimeSpan remaining = deadline - DateTime.UtcNow;
                    if (remaining <= TimeSpan.Zero)
                    {
                        return default(T);
                    }
                    System.Threading.Monitor.Wait(sync, remaining);
                }
                return queue.Dequeue();
            }
        }
    }
}
