/*
 * Carries the name of the service to look up, built through the nested Builder:
 * NewGetServiceParameters, then WithServiceName, then Build, which copies the name into a new
 * instance. ServiceName is JsonIgnore, so Json.NET serializes no members from this object.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
    public class GetServiceParameters
    {
        
        private string serviceName;

		private GetServiceParameters(Builder builder) 
		{
            serviceName = builder.serviceName;
        }

        [JsonIgnore]
        public String ServiceName
        {
            get
            {
                return this.serviceName;
            }
            set
            {
                this.serviceName = value;
            }
        }

        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            StringUtil.Append(resultBuilder, "ServiceName", this.ServiceName);
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }

        public static Builder NewGetServiceParameters()
        {
            return new Builder();
        }

        public class Builder
        {
            /// <summary>
            /// Null until WithServiceName is called; Build copies whatever it holds, null included.
            /// </summary>
            internal String serviceName ;

            internal Builder()
            {
            }

		    public Builder WithServiceName(string serviceName) 
		    {
                this.serviceName = serviceName;
                return this;
            }

			public GetServiceParameters Build()
			{
			    return new GetServiceParameters(this);
			}
        }
    }
}
