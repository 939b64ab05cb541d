/*
 * Holds the restrictions reported back for a stored key-value: an owner id, a global access right
 * and a list of per-user rights. It has no builder or JSON attributes, so callers fill it through
 * its setters, and ToString renders all three fields for logging.
 */
using PrileNia.VRHub.Client.Utilities;

using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.KeyValueStore
{
    public class GetRestrictionsResult
    {
        public string OwnerId
        {
            get => ownerId;
            set => ownerId = value;
        }

        public GlobalAccessRights GlobalAccessRights
        {
            get => globalAccessRights;
            set => globalAccessRights = value;
        }

        public List<UserAccessResult> UserAccessList
        {
            get => userAccessList;
            set => userAccessList = value;
        }

        /// <summary>
        /// The list part is written by hand from each element's own ToString, so two entries A and
        /// B give "UserAccessList=[A,B]" and an empty list gives "UserAccessList=[]".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(this.GetType().FullName);
            builder.Append("[");
            StringUtil.Append(builder, "OwnerId", this.OwnerId).Append(",");
            StringUtil.Append(builder, "GlobalAccessRights", this.GlobalAccessRights).Append(",");
            builder.Append("UserAccessList=[");
            for (int i = 0; i < this.UserAccessList.Count; i++)
            {
                builder.Append(this.UserAccessList[i]);
                if (i != this.UserAccessList.Count - 1)
                {
                    builder.Append(",");
                }
            }
            builder.Append("]");
            builder.Append("]");
            return builder.ToString();
        }

        private string ownerId;
        private GlobalAccessRights globalAccessRights;
        /// <summary>
        /// Starts as an empty list so that ToString can iterate a fresh instance; assigning null
        /// through the setter makes ToString throw.
        /// </summary>
        private List<UserAccessResult> userAccessList = new List<UserAccessResult>();

    }
}
