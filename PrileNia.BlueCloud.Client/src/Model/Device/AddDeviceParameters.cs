/*
 * Holds the device id, name and user id sent when a device is added. Instances are created only
 * through the nested Builder: NewAddDeviceParameters returns an empty builder, the With methods
 * fill it in any order, and Build copies the builder's three values into a new instance. Json.NET
 * serializes the three values under the lowercase names set by the JsonProperty attributes.
 * ToString gives a one-line dump of the type name and all three values.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.Device
{
    public class AddDeviceParameters
    {
        
        private string deviceId;
        private string name;
        private string userId;

		/// <summary>
		/// Private, so Build is the only way to create an instance. The values are copied at the
		/// moment Build runs, so later With calls on the same builder do not change instances
		/// already built. A value that was never set stays null.
		/// </summary>
		private AddDeviceParameters(Builder builder) 
		{
            deviceId = builder.deviceId;
            name = builder.name;
            userId = builder.userId;
}

        [JsonProperty(PropertyName = "deviceId")]
        public string DeviceId
        {
            get
            {
                return deviceId;
            }
            set
            {
                this.deviceId = value;
            }
        }

        [JsonProperty(PropertyName = "name")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
            }
        }

        [JsonProperty(PropertyName = "userId")]
        public string UserId
        {
            get
            {
                return userId;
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
            StringUtil.Append(resultBuilder, "Name", this.Name).Append(",");
            StringUtil.Append(resultBuilder, "UserId", this.UserId);
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }

        public static Builder NewAddDeviceParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            /// <summary>
            /// Internal rather than private so the outer class's constructor can read them. They
            /// start null and each With call overwrites one of them, so a repeated call keeps the
            /// last value.
            /// </summary>
            internal string deviceId;
            internal string name;
            internal string userId;

            internal Builder()
            {
            }

            public Builder WithDeviceId(string deviceId)
            {
                this.deviceId = deviceId;
                return this;
            }

            public Builder WithName(string name)
            {
                this.name = name;
                return this;
            }

            public Builder WithUserId(string userId)
            {
                this.userId = userId;
                return this;
            }

            public AddDeviceParameters Build()
            {
                return new AddDeviceParameters(this);
            }
        }
    }
}
