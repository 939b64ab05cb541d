/*
 * Holds no search values: the nested Builder has nothing to set, so NewSearchServicesParameters
 * followed by Build gives an empty instance, and ToString prints only the type name and an empty
 * pair of brackets.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
    public class SearchServicesParameters
    {
        
		private SearchServicesParameters(Builder builder) 
		{
        }

        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }

        public static Builder NewSearchServicesParameters()
        {
            return new Builder();
        }

        public class Builder
        {

            internal Builder()
            {
            }

			public SearchServicesParameters Build()
			{
			    return new SearchServicesParameters(this);
			}
        }
    }
}
