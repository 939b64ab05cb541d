/*
 * Holds the answer of a username availability check as one flag. Available defaults to false, so
 * an answer that never sets it reads as not available.
 */
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for result for checking username availability
    /// </summary>
    public class CheckUsernameAvailabilityResult
    {
        private bool available;

        public bool Available
        {
            get => available;
            set => available = value;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Available", Available);
            sb.Append("]");
            return sb.ToString();
        }
    }
}
