/*
 * Carries the device id and optional user id for removing a device, built only through the nested
 * Builder: NewRemoveDeviceParameters, then WithDeviceId and WithUserId in any order, then Build.
 * Both values are JsonIgnore, so Json.NET puts neither into a serialized body.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.Device
{
    public class RemoveDeviceParameters
    {
        
        private string deviceId ;
        private string userId ;

		/// <summary>
		/// Reached only from Builder.Build, and the copy is taken at that moment. One builder can
		/// therefore produce several instances that differ only in what was set between Build
		/// calls.
		/// </summary>
		private RemoveDeviceParameters(Builder builder) 
		{
            deviceId = builder.deviceId;
            userId = builder.userId;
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

        /// <summary>
        /// False only while the user id is null, which is its state when WithUserId was never
        /// called or was called with null.
        /// </summary>
        [JsonIgnore]
        public bool HasUserId
        {
            get
            {
                return this.userId != null;
            }
        }

        [JsonIgnore]
        public String UserId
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
            StringUtil.Append(resultBuilder, "DeviceId", this.DeviceId).Append(",");
            StringUtil.Append(resultBuilder, "UserId", this.UserId);
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }

        public static Builder NewRemoveDeviceParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            internal string deviceId;
            internal string userId;

            internal Builder()
            {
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

            public RemoveDeviceParameters Build()
            {
                return new RemoveDeviceParameters(this);
            }
        }
    }
}
