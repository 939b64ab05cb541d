namespace Jalmemex.AdvancedPackageManager.Utilities.Progress
{
    /// <summary>
    /// Progress of a transfer as a fraction from 0 to 1.
    /// </summary>
    public class ProgressChangedEvent
    {
        private readonly double progress;

        public ProgressChangedEvent(double progress)
        {
            this.progress = progress;
        }

        public double Progress { get { return progress; } }
    }
}
