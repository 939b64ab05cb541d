/*
 * Holds the list of services found by a search, each as a nested ServiceResult with name,
 * location, status and endpoints. ToString prints Content=[...] using each ServiceResult's own
 * ToString. Each ServiceResult prints its endpoints the same way, so the output nests three levels
 * deep.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
    public class SearchServicesResult
    {
        
        
        /// <summary>
        /// Unlike the endpoints list inside ServiceResult, this list has no initializer, so it is
        /// null until the setter assigns it.
        /// </summary>
        private List<ServiceResult> content ;

        public List<ServiceResult> Content
        {
            get
            {
                return this.content;
            }
            set
            {
                this.content = value;
            }
        }

        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            resultBuilder.Append("Content=[");
            // A comma follows every service except the last, so two services print as the first, a
            // comma, then the second inside Content=[...].
            for (int index = 0; index < this.Content.Count; index++)
            {
                resultBuilder.Append(this.Content[index].ToString());
                if (index != this.Content.Count - 1)
                {
                    resultBuilder.Append(",");
                }
            }
            resultBuilder.Append("]");
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }

        public class ServiceResult
        {
            
            
            private string name ;
            private string location ;
            private string status ;
            /// <summary>
            /// Starts as an empty list, so ToString has a list to loop over on a new instance; with
            /// no endpoints it prints Endpoints=[].
            /// </summary>
            private List<Endpoint> endpoints = new List<Endpoint>();
    
            public string Name
            {
                get
                {
                    return this.name;
                }
                set
                {
                    this.name = value;
                }
            }
    
            public string Location
            {
                get
                {
                    return this.location;
                }
                set
                {
                    this.location = value;
                }
            }
    
            public string Status
            {
                get
                {
                    return this.status;
                }
                set
                {
                    this.status = value;
                }
            }
    
            public List<Endpoint> Endpoints
            {
                get
                {
                    return this.endpoints;
                }
                set
                {
                    this.endpoints = value;
                }
            }

            public override String ToString()
            {
                StringBuilder resultBuilder = new StringBuilder();
                resultBuilder.Append(this.GetType().FullName);
                resultBuilder.Append("[");
                StringUtil.Append(resultBuilder, "Name", this.Name).Append(",");
                StringUtil.Append(resultBuilder, "Location", this.Location).Append(",");
                StringUtil.Append(resultBuilder, "Status", this.Status).Append(",");
                // Endpoints come after the comma that follows Status. Each endpoint is printed
                // through its own ToString, with a comma after all but the last.
                resultBuilder.Append("Endpoints=[");
                for (int index = 0; index < this.Endpoints.Count; index++)
                {
                    resultBuilder.Append(this.Endpoints[index].ToString());
                    if (index != this.Endpoints.Count - 1)
                    {
                        resultBuilder.Append(",");
                    }
                }
                resultBuilder.Append("]");
                resultBuilder.Append("]");
                return resultBuilder.ToString();
            }
        }
    }
}
