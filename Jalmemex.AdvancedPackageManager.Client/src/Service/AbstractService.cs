/*
 * Queues caller-supplied work on the thread pool and hands back a task handle at once. Any
 * exception from the work becomes an error result passed to the error handler, and the task is
 * finished in every case.
 */
using Jalmemex.AdvancedPackageManager.Client.Model;
using Jalmemex.AdvancedPackageManager.Client.Service;
using System;
using System.Threading;

namespace Jalmemex.AdvancedPackageManager.Client.Service
{
    public abstract class AbstractService
    {
        protected IAsyncTask Execute(ExecuteHandler executeHandler, ErrorHandler errorHandler)
        {
            AsyncTask task = new AsyncTask();
            ThreadPool.QueueUserWorkItem(delegate {
                try
                {
                    executeHandler();
                }
                catch (Exception exception)
                {
                    // A failure in the work goes to the error handler instead of ending the process.
                    errorHandler(this, ErrorResult.NewErrorResult().WithStatus(1).WithError("ERROR_EXECUTE").WithMessage(exception.Message).WithPath("").Build());
                }
                finally
                {
                    // In finally so the task finishes after success or failure alike.
                    task.Finish();
                }
            });
            return task;
        }
    }
}
