/*
 * Holds the user records returned by a user search as a list of nested UserResult objects, each
 * carrying an id, username, email, full name, enabled flag and roles. Nothing here builds or
 * validates the list: both levels are plain settable properties. ToString writes the outer type
 * name and then delegates to each entry's own ToString, joining the pieces with commas.
 */
using PrileNia.VRHub.Client.Utilities;
using System.Collections.Generic;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for result for seaching users
    /// </summary>
    public class SearchUsersResult
    {
        /// <summary>
        /// Left null until assigned.
        /// </summary>
        private List<UserResult> content;

        /// <summary>
        /// The setter stores the list reference it is given, so later changes to that list by the
        /// caller show up here.
        /// </summary>
        public List<UserResult> Content
        {
            get => content;
            set => content = value;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            sb.Append("Content=[");
            // A null Content reads as empty; a null entry inside the list still throws.
            for (int i = 0; i < Content?.Count; i++)
            {
                // Each entry writes its own full TypeName[...] text, so the output nests brackets.
                sb.Append(Content[i].ToString());
                // A comma goes only between entries: with three entries, i = 0 and 1 each append
                // one, and i = 2 is the last, so it appends none.
                if (i != Content.Count - 1) sb.Append(",");
            }
            // The first bracket closes "Content=[" and the second closes the bracket opened after
            // the type name.
            sb.Append("]");
            sb.Append("]");
            return sb.ToString();
        }

        /// <summary>
        /// POJO of user result
        /// </summary>
        public class UserResult
        {
            private string id;
            private string username;
            private string email;
            private string fullname;
            /// <summary>
            /// Stays false unless assigned, and ToString prints it either way.
            /// </summary>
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
                // For this nested class, FullName joins the outer and inner type names with '+',
                // as in "...SearchUsersResult+UserResult".
                sb.Append(GetType().FullName);
                sb.Append("[");
                StringUtil.Append(sb, "Id", Id).Append(",");
                StringUtil.Append(sb, "Username", Username).Append(",");
                StringUtil.Append(sb, "Email", Email).Append(",");
                StringUtil.Append(sb, "Fullname", Fullname).Append(",");
                StringUtil.Append(sb, "Enabled", Enabled).Append(",");
                sb.Append("Roles=[");
                // Roles never set read as none, as in the outer list.
                for(int i = 0; i < Roles?.Count; i++)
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
}
