/*
 * Converts fractional progress to whole percentages and prints each change.
 */
using Jalmemex.AdvancedPackageManager.Utilities.Console;

namespace Jalmemex.AdvancedPackageManager.Utilities.Progress
{
    /// <summary>
    /// Writes progress to the console, once for each whole percent reached.
    /// </summary>
    public class ProgressConsoleLogger
    {
        private static readonly IConsole console = ConsoleFactory.GetConsole();

        /// <summary>
        /// -1 ensures the first event, even at 0%, is printed.
        /// </summary>
        private int lastPercentage = -1;

        public void WriteProgress(ProgressChangedEvent evt)
        {
            // Truncates: 0.257 gives 25, 0.999 gives 99.
            int percentage = (int)(evt.Progress * 100);
            if (percentage != lastPercentage)
            {
                lastPercentage = percentage;
                console.WriteLine("Progress: {0}%", percentage);
            }
        }
    }
}
