/*
 * Holds one service as returned by a lookup: its name, location and status, plus its instances and
 * endpoints. ToString prints the three strings and then both lists, each element through its own
 * ToString, inside Instances=[...] and Endpoints=[...] sections.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
    public class GetServiceResult
    {
        
        
        private string name ;
        private string location ;
        private string status ;
        /// <summary>
        /// Both lists start empty rather than null, so a fresh object with nothing assigned prints
        /// Instances=[] and Endpoints=[]. The setters replace the list reference with whatever the
        /// caller passes.
        /// </summary>
        private List<Instance> instances = new List<Instance>();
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

        public List<Instance> Instances
        {
            get
            {
                return this.instances;
            }
            set
            {
                this.instances = value;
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
            resultBuilder.Append("Instances=[");
            // A comma follows every element except the one at Count - 1; with three instances,
            // commas come after indices 0 and 1 only.
            for (int index = 0; index < this.Instances.Count; index++)
            {
                resultBuilder.Append(this.Instances[index].ToString());
                if (index != this.Instances.Count - 1)
                {
                    resultBuilder.Append(",");
                }
            }
            // This comma separates the closed Instances section from the Endpoints section that
            // follows.
            resultBuilder.Append("]").Append(",");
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
            // The first of the two closing brackets ends the Endpoints list and the second ends
            // the whole object.
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }
    }
}
