/*
 * Receives the id, user name, email and full name returned for the current user. With no declared
 * constructor it has a public parameterless one, and its public setters let a deserializer or
 * caller fill it field by field. Any field never set stays null. ToString lists all four, comma
 * separated, after the full type name.
 */
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for result for getting the current user
    /// </summary>
    public class GetCurrentUserResult
    {
        private string id;
        private string username;
        private string email;
        private string fullname;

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

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            StringUtil.Append(sb, "Id", Id).Append(",");
            StringUtil.Append(sb, "Username", Username).Append(",");
            StringUtil.Append(sb, "Email", Email).Append(",");
            StringUtil.Append(sb, "Fullname", Fullname);
            sb.Append("]");
            return sb.ToString();
        }
    }
}
