/*
 * Receives a user as returned by a single user lookup: id, user name, email, full name, an enabled
 * flag and a list of role names. Its implicit parameterless constructor and public setters let
 * fields be filled one by one. Enabled reads false and Roles null until set. ToString renders the
 * scalar fields through StringUtil.Append and writes the roles itself as a bracketed, comma
 * separated list.
 */
using PrileNia.VRHub.Client.Utilities;
using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for resut for getting a user
    /// </summary>
    public class GetUserResult
    {
        private string id;
        private string username;
        private string email;
        private string fullname;
        private bool enabled;
        private List<string> roles;

        public string Id
        {
            get => id;
            set => id = value;
        }

        public string Username
        {
            get => username;
            set => username = value;
        }

        public string Email
        {  
            get => email;
            set => email = value;
        }

        public string Fullname
        {
            get => fullname;
            set => fullname = value;
        }

        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public List<string> Roles
        {
            get => roles;
            set => roles = value;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Id", Id).Append(",");
            StringUtil.Append(sb, "Username", Username).Append(",");
            StringUtil.Append(sb, "Email", Email).Append(",");
            StringUtil.Append(sb, "Fullname", Fullname).Append(",");
            StringUtil.Append(sb, "Enabled", Enabled).Append(",");
            // Roles are written by hand; for example, a list holding admin and user gives
            // Roles=[admin,user]. The inner bracket closes the list and the next one closes the
            // whole object.
            sb.Append("Roles=[");
            // Roles never set read as none.
            for (int i = 0; i < Roles?.Count; i++)
            {
                sb.Append(Roles[i]);
                if (i != Roles.Count - 1) sb.Append(",");
            }
            sb.Append("]");
            sb.Append("]");
            return sb.ToString();
        }
    }
}
