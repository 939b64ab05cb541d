/*
 * Holds the single yes or no answer of a tenant availability check; a new instance reads false
 * until Available is set, and ToString shows that flag after the full type name.
 */
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Tenant
{
    /// <summary>
    /// POJO for result for checking tenant availability
    /// </summary>
    public class CheckTenantAvailabilityResult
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
