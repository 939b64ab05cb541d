/*
 * Carries a request to grant a user access to a device: optional tenant id or tenant name, the
 * device id, the user id and a passcode. The nested Builder collects the five values and Build
 * copies them into a new instance. Only the passcode has a JsonProperty attribute and every other
 * property is JsonIgnore, so a Json.NET body built from this object holds just the passcode, under
 * the name passcode. ToString lists the other values but masks the passcode.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.DeviceAuthorization
{
    public class GrantAccessToDeviceParameters
    {
        
        private System.Guid tenantId ;
        private String tenantName ;
        private string deviceId ;
        private string userId ;
        private string passcode ;

		/// <summary>
		/// Copies all five builder values at the moment Build runs. The strings are immutable and
		/// the Guid is a value, so later builder changes do not reach an instance already built.
		/// </summary>
		private GrantAccessToDeviceParameters(Builder builder) 
		{
            tenantId = builder.tenantId;
            tenantName = builder.tenantName;
            deviceId = builder.deviceId;
            userId = builder.userId;
            passcode = builder.passcode;
        }

        /// <summary>
        /// Reads Guid.Empty, the default for a Guid never set through WithTenantId, as no tenant
        /// id.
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
        /// False only while tenantName is null. It is independent of HasTenantId, so both, one or
        /// neither can be true.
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

        [JsonIgnore]
        public string UserId
        {
            get
            {
                return this.userId;
            }
            set
            {
                this.userId = value;
            }
        }

        /// <summary>
        /// The one property Json.NET writes into a serialized body, under the lowercase name
        /// passcode; the other four travel outside the body, if at all.
        /// </summary>
        [JsonProperty(PropertyName = "passcode")]
        public string Passcode
        {
            get
            {
                return passcode;
            }
            set
            {
                this.passcode = value;
            }
        }
        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            StringUtil.Append(resultBuilder, "TenantId", this.TenantId).Append(",");
            StringUtil.Append(resultBuilder, "TenantName", this.TenantName).Append(",");
            StringUtil.Append(resultBuilder, "DeviceId", this.DeviceId).Append(",");
            StringUtil.Append(resultBuilder, "UserId", this.UserId).Append(",");
            // The passcode is replaced by the literal "***", so its value never reaches the
            // string.
            StringUtil.Append(resultBuilder, "Passcode", "***").Append(",");
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }

        public static Builder NewGrantAccessToDeviceParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            /// <summary>
            /// Set only through the With methods. Each With call overwrites its field and returns
            /// the same builder, so calls chain and a repeated call keeps the last value.
            /// </summary>
            internal System.Guid tenantId;
            internal String tenantName;
            internal string deviceId;
            internal string userId;
            internal string passcode;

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

            public Builder WithUserId(string userId)
            {
                this.userId = userId;
                return this;
            }

            public Builder WithPasscode(string passcode)
            {
                this.passcode = passcode;
                return this;
            }

            public GrantAccessToDeviceParameters Build()
            {
                return new GrantAccessToDeviceParameters(this);
            }
        }
    }
}
