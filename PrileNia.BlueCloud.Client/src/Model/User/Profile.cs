/*
 * Describes an organization, department, location and function profile in the user model, built
 * through NewProfile, the With methods and Build. Build copies the builder's values into a new
 * instance via the private constructor, so unset fields stay null. The four properties serialize
 * with Newtonsoft.Json under lowercase names, and ToString prints them after the full type name.
 * It mirrors the profile type in the tenant model field for field but is a separate type, so
 * values of one cannot be passed where the other is expected.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.User
{
    /// <summary>
    /// POJO for profile
    /// </summary>
    public class Profile
    {
        private string organization;
        private string department;
        private string location;
        private string function;

        /// <summary>
        /// Reads the builder at Build time only, so With calls made afterwards affect just the
        /// instances built later.
        /// </summary>
        private Profile(Builder builder)
        {
            organization = builder.organization;
            department = builder.department;
            location = builder.location;
            function = builder.function;
        }

        [JsonProperty("organization")]
        public string Organization
        {
            get => organization;
            set => organization = value;
        }

        [JsonProperty("department")]
        public string Department
        {
            get => department;
            set => department = value;
        }

        [JsonProperty("location")]
        public string Location
        {
            get => location;
            set => location = value;
        }

        [JsonProperty("function")]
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
            // Commas go between fields only, none after Function.
            StringUtil.Append(sb, "Organization", Organization).Append(",");
            StringUtil.Append(sb, "Department", Department).Append(",");
            StringUtil.Append(sb, "Location", Location).Append(",");
            StringUtil.Append(sb, "Function", Function);
            sb.Append("]");
            return sb.ToString();
        }

        public static Builder NewProfile()
        {
            return new Builder();
        }

        /// <summary>
        /// Each With method overwrites one field and returns this builder for chaining. The
        /// internal constructor makes NewProfile the way in from other assemblies.
        /// </summary>
        public class Builder
        {
            internal string organization;
            internal string department;
            internal string location;
            internal string function;

            internal Builder()
            {
            }

            public Builder WithOrganization(string organization)
            {
                this.organization = organization;
                return this;
            }

            public Builder WithDepartment(string department)
            {
                this.department = department;
                return this;
            }

            public Builder WithLocation(string location)
            {
                this.location = location;
                return this;
            }

            public Builder WithFunction(string function)
            {
                this.function = function;
                return this;
            }

            public Profile Build()
            {
                return new Profile(this);
            }
        }
    }
}
