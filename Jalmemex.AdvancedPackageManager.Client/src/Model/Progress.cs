/*
 * Wraps one progress value reported during package installation; only code in this assembly can
 * create it.
 */
namespace Jalmemex.AdvancedPackageManager.Client.Model
{
    public class Progress
    {
        private double value;

        internal Progress(double value)
        {
            this.value = value;
        }

        public double Value
        {
            get
            {
                return value;
            }
        }
    }
}
