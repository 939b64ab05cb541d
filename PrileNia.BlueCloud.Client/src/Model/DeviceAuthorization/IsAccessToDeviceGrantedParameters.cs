/*
 * Carries the question of whether a user has access to a device: optional tenant id or tenant
 * name, the device id and the user id. Instances come only from the nested Builder, whose Build
 * copies the four values. All four properties are JsonIgnore, so Json.NET writes none of them into
 * a serialized body. HasTenantId and HasTenantName report which tenant form was given.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.DeviceAuthorization
{
    public class IsAccessToDeviceGrantedParameters
    {
        
        private System.Guid tenantId ;
        private String tenantName ;
        private string deviceId ;
        private string userId ;

		/// <summary>
		/// Reached only through Builder.Build, so the Has properties reflect exactly what was set
		/// on the builder before that call.
		/// </summary>
		private IsAccessToDeviceGrantedParameters(Builder builder) 
		{
            tenantId = builder.tenantId;
            tenantName = builder.tenantName;
            deviceId = builder.deviceId;
            userId = builder.userId;
        }

        /// <summary>
        /// Treats Guid.Empty as no tenant id. Since that is what an unassigned Guid field holds,
        /// leaving out WithTenantId makes this false.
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
        /// False only while tenantName is null; any non-null name, whatever its content, counts as
        /// supplied.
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

        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            // TenantId is printed whether or not HasTenantId is true, so an unset id shows up as
            // Guid.Empty.
            StringUtil.Append(resultBuilder, "TenantId", this.TenantId).Append(",");
            StringUtil.Append(resultBuilder, "TenantName", this.TenantName).Append(",");
            StringUtil.Append(resultBuilder, "DeviceId", this.DeviceId).Append(",");
            StringUtil.Append(resultBuilder, "UserId", this.UserId).Append(",");
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }

        public static Builder NewIsAccessToDeviceGrantedParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            /// <summary>
            /// Internal so the outer class's private constructor can read them; tenantId starts as
            /// Guid.Empty and the strings start as null.
            /// </summary>
            internal System.Guid tenantId;
            internal String tenantName;
            internal string deviceId;
            internal string userId;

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

            public IsAccessToDeviceGrantedParameters Build()
            {
                return new IsAccessToDeviceGrantedParameters(this);
            }
        }
    }
}
