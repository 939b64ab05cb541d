/*
 * Bundles a user name and the four profile fields for a profile update. Callers start from
 * NewSetProfileParameters, chain the With methods on the Builder and call Build, which copies the
 * builder's current values into a new instance; values never set stay null. Organization,
 * department, location and function serialize with Newtonsoft.Json under lowercase names. Username
 * is marked JsonIgnore and so is left out of the serialized form.
 */
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Profile
{
    /// <summary>
    /// POJO for parameters for setting profile
    /// </summary>
    public class SetProfileParameters
    {
        private string username;
        private string organization;
        private string department;
        private string location;
        private string function;

        /// <summary>
        /// Copies each value once, so changing the builder after Build does not alter an instance
        /// already built, since the strings are immutable.
        /// </summary>
        private SetProfileParameters(Builder builder)
        {
            username = builder.username;
            organization = builder.organization;
            department = builder.department;
            location = builder.location;
            function = builder.function;
        }

        /// <summary>
        /// Excluded from serialization, so the user name is not part of the JSON produced from this
        /// object.
        /// </summary>
        [JsonIgnore]
        public string Username
        {
            get => username;
            set => username = value;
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
            // Username is included here even though it is left out of the JSON, so the text form
            // shows every stored field, serialized or not.
            StringUtil.Append(sb, "Username", Username).Append(",");
            StringUtil.Append(sb, "Organization", Organization).Append(",");
            StringUtil.Append(sb, "Department", Department).Append(",");
            StringUtil.Append(sb, "Location", Location).Append(",");
            StringUtil.Append(sb, "Function", Function);
            sb.Append("]");
            return sb.ToString();
        }

        public static Builder NewSetProfileParameters()
        {
            return new Builder();
        }

        /// <summary>
        /// Mutable staging area: each With call overwrites its field, so the last value wins, and
        /// returns the same builder for chaining. Its constructor is internal, so code in other
        /// assemblies must obtain one through NewSetProfileParameters.
        /// </summary>
        public class Builder
        {
            internal string username;
            internal string organization;
            internal string department;
            internal string location;
            internal string function;

            internal Builder()
            {
            }

            public Builder WithUsername(string username)
            {
                this.username = username;
                return this;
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

            public SetProfileParameters Build()
            {
                return new SetProfileParameters(this);
            }
        }
    }
}
