/*
 * Holds what identifies a device's passcode request: an optional tenant, given by Guid or by name,
 * and the device id. It is built through the nested Builder, whose Build copies all three values
 * into a new instance. Every property is JsonIgnore, so Json.NET serializes none of them. The Has
 * properties let a caller check which tenant form was supplied.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.DeviceAuthorization
{
    public class GetPasscodeParameters
    {
        
        private System.Guid tenantId ;
        private String tenantName ;
        private string deviceId ;

		private GetPasscodeParameters(Builder builder) 
		{
            tenantId = builder.tenantId;
            tenantName = builder.tenantName;
            deviceId = builder.deviceId;
        }

        /// <summary>
        /// A tenant id equal to Guid.Empty counts as absent. That is also the value of a Guid field
        /// never assigned, so a builder without a WithTenantId call yields false here.
        /// </summary>
        [JsonIgnore]
        public bool HasTenantId
        {
            get
            {
                return !tenantId.Equals(System.Guid.Empty);
            }
        }

        [JsonIgnore]
        public System.Guid TenantId
        {
            get
            {
                return this.tenantId;
            }
            set
            {
                this.tenantId = value;
            }
        }

        /// <summary>
        /// False only while the tenant name is null. Nothing in this class stops both a tenant id
        /// and a tenant name from being set, so a caller may see both Has properties true.
        /// </summary>
        [JsonIgnore]
        public bool HasTenantName
        {
            get
            {
                return this.tenantName != null;
            }
        }

        [JsonIgnore]
        public String TenantName
        {
            get
            {
                return this.tenantName;
            }
            set
            {
                this.tenantName = value;
            }
        }

        [JsonIgnore]
        public string DeviceId
        {
            get
            {
                return this.deviceId;
            }
            set
            {
                this.deviceId = value;
            }
        }

        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            // TenantId is a Guid and is always printed, even when it equals Guid.Empty and
            // HasTenantId is false.
            StringUtil.Append(resultBuilder, "TenantId", this.TenantId).Append(",");
            StringUtil.Append(resultBuilder, "TenantName", this.TenantName).Append(",");
            StringUtil.Append(resultBuilder, "DeviceId", this.DeviceId);
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }

        public static Builder NewGetPasscodeParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            /// <summary>
            /// tenantId is a value type, so it holds Guid.Empty until WithTenantId sets it; the two
            /// string fields start null.
            /// </summary>
            internal System.Guid tenantId;
            internal String tenantName;
            internal string deviceId;

            internal Builder()
            {
            }

            public Builder WithTenantId(System.Guid tenantId)
            {
                this.tenantId = tenantId;
                return this;
            }

            public Builder WithTenantName(string tenantName)
            {
                this.tenantName = tenantName;
                return this;
            }

            public Builder WithDeviceId(string deviceId)
            {
                this.deviceId = deviceId;
                return this;
            }

            public GetPasscodeParameters Build()
            {
                return new GetPasscodeParameters(this);
            }
        }
    }
}
