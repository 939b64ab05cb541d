/*
 * Holds the optional device id, device name and user id filters for a device search, plus whatever
 * the inherited PageableParameters carries, and turns them into a query string. The nested Builder
 * extends the base builder with the three filters; Build passes it to the base constructor and
 * then copies the filters. GetQuery adds each filter that is not null, then lets the base class
 * append its own parameters to the same QueryParametersBuilder before building the result.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;
using PrileNia.BlueCloud.Client.Web;

namespace PrileNia.BlueCloud.Client.Model.Device
{
    public class SearchDevicesParameters : PageableParameters<SearchDevicesParameters.Builder>
    {
        
        private string deviceId;
        private string deviceName;
        private string userId;

		/// <summary>
		/// base(builder) runs before the filters are copied, so the base class reads its state from
		/// the same builder object the caller filled in.
		/// </summary>
		private SearchDevicesParameters(Builder builder)
            : base(builder)
		{
            deviceId = builder.deviceId;
            deviceName = builder.deviceName;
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

        [JsonProperty(PropertyName = "deviceName")]
        public string DeviceName
        {
            get
            {
                return deviceName;
            }
            set
            {
                this.deviceName = value;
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

        /// <summary>
        /// Only a null filter is skipped; any other string is handed to the query builder. For
        /// example, if only WithDeviceName("lab") was called, deviceId and userId fail their
        /// checks. Only deviceName is appended, followed by whatever AppendQueryParameters adds.
        /// </summary>
        public string GetQuery()
        {
            QueryParametersBuilder queryParameters = new QueryParametersBuilder();
            queryParameters.Append("deviceId", this.deviceId, delegate (string deviceId)
            {
                return deviceId != null;
            });
            queryParameters.Append("deviceName", this.deviceName, delegate (string deviceName)
            {
                return deviceName != null;
            });
            queryParameters.Append("userId", this.userId, delegate (string userId)
            {
                return userId != null;
            });
            // Runs after the three filters, so the inherited parameters follow them in the
            // builder.
            this.AppendQueryParameters(queryParameters);
            return queryParameters.Build();
        }

        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            // The base class's own ToString output is nested inside this one's brackets, ahead of
            // the three filters.
            resultBuilder.Append(base.ToString()).Append(",");
            StringUtil.Append(resultBuilder, "DeviceId", this.DeviceId).Append(",");
            StringUtil.Append(resultBuilder, "DeviceName", this.DeviceName).Append(",");
            StringUtil.Append(resultBuilder, "UserId", this.UserId);
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }

        public static Builder NewSearchDevicesParameters()
        {
            return new Builder();
        }

        public class Builder : PageableParameters<Builder>.Builder
        {
            internal string deviceId;
            internal string deviceName;
            internal string userId;

            /// <summary>
            /// Hands this instance to the inherited SetOuterBuilder at construction, before any
            /// With call can run.
            /// </summary>
            internal Builder()
            {
                SetOuterBuilder(this);
            }

            public Builder WithDeviceId(string deviceId)
            {
                this.deviceId = deviceId;
                return this;
            }

            public Builder WithDeviceName(string deviceName)
            {
                this.deviceName = deviceName;
                return this;
            }

            public Builder WithUserId(string userId)
            {
                this.userId = userId;
                return this;
            }

            public SearchDevicesParameters Build()
            {
                return new SearchDevicesParameters(this);
            }
        }
    }
}
