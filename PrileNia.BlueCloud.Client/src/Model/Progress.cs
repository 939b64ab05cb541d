using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model
{
    /// <summary>
    /// Progress of a transfer, from 0.0 (started) to 1.0 (done).
    /// </summary>
    public class Progress
    {
        private double value;

        internal Progress(double value)
        {
            this.value = value;
        }

        /// <summary>
        /// Share of the transfer done, from 0.0 to 1.0.
        /// </summary>
        public double Value
        {
            get { return value; }
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "Value", Value);
            builder.Append("]");
            return builder.ToString();
        }
    }
}
