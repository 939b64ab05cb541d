/*
 * Describes a tenant availability check by tenant id, tenant name or name, assembled through a
 * Builder and Build. The Has properties report which identifiers were supplied. A tenant id counts
 * as supplied when it differs from Guid.Empty, and a tenant name when it is not null. Every public
 * property carries JsonIgnore, so serializing it with Newtonsoft.Json emits none of these values.
 */
using Newtonsoft.Json;
using PrileNia.BlueCloud.Client.Web;
using PrileNia.VRHub.Client.Utilities;
using System;
using System.Text;

namespace PrileNia.BlueCloud.Client.Model.Tenant
{
    public class CheckTenantAvailabilityParameters
    {
        private Guid tenantId;
        private string tenantName;
        private string name;

        private CheckTenantAvailabilityParameters(Builder builder)
        {
            tenantId = builder.tenantId;
            tenantName = builder.tenantName;
            name = builder.name;
        }

        [JsonIgnore]
        public bool HasTenantId => !tenantId.Equals(Guid.Empty);
        
        [JsonIgnore]
        public Guid TenantId
        {
            get => tenantId;
            set => tenantId = value;
        }

        [JsonIgnore]
        public bool HasTenantName => tenantName != null;

        [JsonIgnore]
        public string TenantName
        {
            get => tenantName;
            set => tenantName = value;
        }

        [JsonIgnore]
        public string Name 
        {
            get => name;
            set => name = value;
        }
        

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetType().FullName);
            sb.Append("[");
            // TenantId is written even when it is Guid.Empty, so the text form always has three
            // entries.
            StringUtil.Append(sb, "TenantId", TenantId).Append(",");
            StringUtil.Append(sb, "TenantName", TenantName).Append(",");
            StringUtil.Append(sb, "Name", name);
            sb.Append("]");
            return sb.ToString();
        }

        public static Builder NewCheckTenantAvailabilityParameters()
        {
            return new Builder();
        }

        public class Builder 
        {
            /// <summary>
            /// Starts as Guid.Empty, which HasTenantId treats as no id given.
            /// </summary>
            internal Guid tenantId;
            internal string tenantName;
            internal string name;

            internal Builder() {
            }

            public Builder WithTenantId(Guid tenantId)
            {
                this.tenantId = tenantId;
                return this;
            }

            public Builder WithTenantName(string tenantName)
            {
                this.tenantName = tenantName;
                return this;
            }

            public Builder WithName(string name)
            {
                this.name = name;
                return this;
            }

            public CheckTenantAvailabilityParameters Build()
            {
                return new CheckTenantAvailabilityParameters(this);
            }
        }
    }
}
