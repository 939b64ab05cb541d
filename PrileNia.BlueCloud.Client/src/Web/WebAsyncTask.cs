namespace PrileNia.BlueCloud.Client.Web
{
    /// <summary>
    /// Asynchronous task based on web requests
    /// </summary>
    public class WebAsyncTask : IAsyncTask
    {
        /// <summary>
        /// Set before the request is queued, so Cancel can abort a request that is already in
        /// flight.
        /// </summary>
        private IWebRequest webRequest;
        private bool canceled;
        private object sync = new object();
        /// <summary>Creates a web async task</summary>
        public WebAsyncTask()
        {
        }
        /// <summary>Get or set web request</summary>
        public IWebRequest WebRequest
        {
            get { lock(sync) return webRequest; }
            set { lock(sync) this.webRequest = value; }
        }
        /// <summary>Checks if canceled</summary>
        /// <returns>True if canceled</returns>
        public bool IsCanceled
        {
            get { lock(sync) return canceled; }
        }
        /// <summary>
        /// Cancel task and abort web requests
        /// </summary>
        public void Cancel()
        {
            // Cancel and the WebRequest setter share this lock, so a request is either aborted
            // here or stored only after canceled is already true.
            lock(sync)
            {
                // Marked first: the abort can run the response callback on this thread, and that
                // callback must already see the task as canceled.
                canceled = true;

                if (webRequest != null)
                    webRequest.Cancel();
            }
        }
    }
}
