/*
 * Runs queued callbacks one at a time, in order, on a single background thread. Callbacks queued
 * before Start wait until the thread exists. Stop places a null marker after whatever is already
 * queued and waits until the thread has run all of it.
 */
using System.Threading;
using PrileNia.VRHub.Client.Utilities.Collections;
using PrileNia.VRHub.Client.Utilities.Concurrent;

namespace PrileNia.VRHub.Audio.Concurrent
{
    public delegate void AudioWorkerInvoker();

    public class AudioWorker
    {
        private Thread thread;
        private IQueue<AudioWorkerInvoker> queue = new BlockingQueue<AudioWorkerInvoker>();

        public AudioWorker()
        {
            
        }

        public void Start()
        {
            thread = new Thread(() =>
            {
                bool stopProcessing = false;
                while (!stopProcessing)
                {
                    AudioWorkerInvoker invoker = queue.Dequeue();
                    // A null entry is the stop marker, so passing null to InvokeAsync also ends
                    // the worker.
                    if (invoker == null)
                    {
                        stopProcessing = true;
                    }
                    else
                    {
                        // An exception from an invoker is not caught here and ends the loop.
                        invoker();
                    }
                }
            });
            thread.Start();
        }

        public void Stop()
        {
            queue.Enqueue(null);
            // Join blocks the caller until every invoker queued ahead of the marker has finished.
            thread.Join();
        }

        public void InvokeAsync(AudioWorkerInvoker invoker)
        {
            queue.Enqueue(invoker);
        }
    }
}
