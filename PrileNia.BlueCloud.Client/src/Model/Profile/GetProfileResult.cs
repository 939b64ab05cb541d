/*
 * Holds the four text fields of a profile as returned by a profile lookup. It declares no
 * constructor, so it has a public parameterless one. Its public setters let a deserializer or
 * caller fill it field by field, and any field never set stays null. ToString lists the four
 * fields, comma separated, after the full type name.
 */
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Profile
{
    /// <summary>
    /// POJO for result for getting profile
    /// </summary>
    public class GetProfileResult
    {
        private string organization;
        private string department;
        private string location;
        private string function;

        public string Organization
        {
            get => organization;
            set => organization = value;
        }

        public string Department
        {
            get => department;
            set => department = value;
        }

        public string Location
        {
            get => location;
            set => location = value;
        }

        public string Function
        {
            get => function;
            set => function = value;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            // Commas go between fields, with none after the last, so the closing bracket follows
            // Function directly.
            StringUtil.Append(sb, "Organization", Organization).Append(",");
            StringUtil.Append(sb, "Department", Department).Append(",");
            StringUtil.Append(sb, "Location", Location).Append(",");
            StringUtil.Append(sb, "Function", Function);
            sb.Append("]");
            return sb.ToString();
        }
    }
}
