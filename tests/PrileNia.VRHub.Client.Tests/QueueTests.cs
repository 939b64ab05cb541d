/*
 * Tests two queue types: a blocking queue whose plain Dequeue waits for an Enqueue from another
 * thread and whose timed Dequeue returns default(T) when nothing arrives, and a synchronized queue
 * with ordered Dequeue, Count and Clear. The waiting tests enqueue from Task.Run workers that
 * sleep first, so they pass only if Dequeue blocks instead of returning early.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using PrileNia.VRHub.Client.Utilities.Concurrent;
using Xunit;

namespace PrileNia.VRHub.Client.Tests
{
    public class QueueTests
    {
        [Fact]
        public void BlockingQueueKeepsOrderIncludingNullMarkers()
        {
            BlockingQueue<string> queue = new BlockingQueue<string>();
            queue.Enqueue("a");
            // Null is queued as an ordinary item: Count includes it and it comes back in its own
            // place.
            queue.Enqueue(null);
            queue.Enqueue("b");

            Assert.Equal(3, queue.Count);
            Assert.Equal("a", queue.Dequeue());
            Assert.Null(queue.Dequeue());
            // The timed overload's argument is in seconds, as the 0.2 and 190 ms check below
            // shows, and it returns at once when an item is already waiting.
            Assert.Equal("b", queue.Dequeue(1));
        }

        [Fact]
        public void DequeueWaitsForAnItemFromAnotherThread()
        {
            BlockingQueue<string> queue = new BlockingQueue<string>();
            // The 100 ms sleep makes Dequeue start before the item exists.
            Task.Run(() => { Thread.Sleep(100); queue.Enqueue("late"); });

            Assert.Equal("late", queue.Dequeue());
        }

        [Fact]
        public void TimedDequeueReturnsDefaultAfterTheTimeout()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            Assert.Null(new BlockingQueue<string>().Dequeue(0.2));
            // 190 rather than 200 ms leaves slack for timer granularity while still proving the
            // call waited for about its timeout.
            Assert.True(stopwatch.Elapsed >= TimeSpan.FromMilliseconds(190));
            // For a value type the timeout result is default(bool), false, which cannot be told
            // apart from a queued false.
            Assert.False(new BlockingQueue<bool>().Dequeue(0.05));
        }

        [Fact]
        public void TimedDequeueReturnsAnItemArrivingInTime()
        {
            BlockingQueue<bool> queue = new BlockingQueue<bool>();
            Task.Run(() => { Thread.Sleep(100); queue.Enqueue(true); });

            Assert.True(queue.Dequeue(5));
        }

        [Fact]
        public void SynchronizedQueueKeepsOrderAndClears()
        {
            SynchronizedQueue<int> queue = new SynchronizedQueue<int>();
            queue.Enqueue(1);
            queue.Enqueue(2);
            queue.Enqueue(3);

            Assert.Equal(1, queue.Dequeue());
            Assert.Equal(2, queue.Count);
            queue.Clear();
            Assert.Equal(0, queue.Count);
            // Unlike the blocking queue, an empty SynchronizedQueue throws on Dequeue instead of
            // waiting.
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
        }
    }
}
