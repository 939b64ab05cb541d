/*
 * Blocks callers of Join until Finish is called; the manual-reset event stays signaled, so later
 * Join calls return at once.
 */
using System.Threading;

namespace Jalmemex.AdvancedPackageManager.Client.Service
{
    public class AsyncTask : IAsyncTask
    {
        private ManualResetEvent resetEvent = new ManualResetEvent(false);

        public void Finish()
        {
            this.resetEvent.Set();
        }

        public void Join()
        {
            this.resetEvent.WaitOne();
        }
    }
}
