/*
 * Holds one user's access right as reported back, with plain setters and a ToString in the same
 * bracketed format as UserAccess, but with no builder and no JSON attributes.
 */
using PrileNia.VRHub.Client.Utilities;

using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
    public class UserAccessResult
    {
        private string userId;
        private UserAccessRight userAccessRight;

        public string UserId
        {
            get => userId;
            set => userId = value;
        }

        public UserAccessRight UserAccessRight
        {
            get => userAccessRight;
            set => userAccessRight = value;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "UserId", this.UserId).Append(",");
            StringUtil.Append(builder, "UserAccessRight", this.UserAccessRight);
            builder.Append("]");
            return builder.ToString();
        }
    }
}
