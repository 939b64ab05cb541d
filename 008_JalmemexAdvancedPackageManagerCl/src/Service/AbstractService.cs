using Jalmemex.AdvancedPackageManager.Client.Service;
using System.Threading;

namespace Jalmemex.AdvancedPackageManager.Client.Service
{
    public abstract class AbstractService
    {
        protected IAsyncTask Execute(ExecuteHandler executeHandler)
        {
            AsyncTask task = new AsyncTask();
            ThreadPool.QueueUserWorkItem(delegate {
                executeHandler();
                task.Finish();
            });
            return task;
        }
    }
}
