/*
 * Carries the device id and optional user id used to look up one device, built through the nested
 * Builder: NewGetDeviceParameters, then the With methods, then Build. Both properties are marked
 * JsonIgnore, so Json.NET leaves them out of any serialized body. HasUserId tells a caller whether
 * a user id was supplied.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.Device
{
    public class GetDeviceParameters
    {
        
        private string deviceId ;
        private string userId ;

		/// <summary>
		/// Copies the builder's values as they stand when Build is called, so calling Build again
		/// after more With calls gives a separate instance.
		/// </summary>
		private GetDeviceParameters(Builder builder) 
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
        /// True unless the user id is null; a builder that never had WithUserId called leaves it
        /// null, so this is then false.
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

        public static Builder NewGetDeviceParameters()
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

            public GetDeviceParameters Build()
            {
                return new GetDeviceParameters(this);
            }
        }
    }
}
