/*
 * Holds the data of one instance as returned by the service: tenant id, name, type, a
 * string-to-string config map and a list of connections. The map and list start null, and
 * HasConfig and HasConnections tell whether they were filled. ToString always prints the three
 * scalar values. It adds a Config section and a Connections section only when the matching member
 * is not null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
    public class GetInstanceResult
    {
        
        
        private System.Guid tenantId ;
        private string name ;
        private string type ;
        /// <summary>
        /// Starts null, not empty, so a caller must check HasConfig before reading it. The setter
        /// stores the caller's dictionary as given.
        /// </summary>
        private Dictionary<string, string> config ;
        private List<Connection> connections ;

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

        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        public bool HasConfig
        {
            get
            {
                return this.config != null;
            }
        }

        public Dictionary<string, string> Config
        {
            get
            {
                return this.config;
            }
            set
            {
                this.config = value;
            }
        }

        public bool HasConnections
        {
            get
            {
                return this.connections != null;
            }
        }

        public List<Connection> Connections
        {
            get
            {
                return this.connections;
            }
            set
            {
                this.connections = value;
            }
        }

        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            StringUtil.Append(resultBuilder, "TenantId", this.TenantId).Append(",");
            StringUtil.Append(resultBuilder, "Name", this.Name).Append(",");
            StringUtil.Append(resultBuilder, "Type", this.Type);
            // The leading comma is written inside this branch rather than after Type, so the
            // output has no stray comma when both Config and Connections are null.
            if (this.HasConfig)
            {
                resultBuilder.Append(",");
                resultBuilder.Append("Config=[");
                // A foreach over a Dictionary gives no position, so index counts entries to leave
                // the comma off the last one. With two entries, the first is followed by a comma
                // and the second is not. An empty but non-null map prints Config=[].
                int index = 0;
                foreach (KeyValuePair<string, string> entry in this.Config)
                {
                    StringUtil.Append(resultBuilder, entry.Key, entry.Value);
                    if (index != this.Config.Count - 1)
                    {
                        resultBuilder.Append(",");
                    }
                    index++;
                }
                resultBuilder.Append("]");
            }
            if (this.HasConnections)
            {
                resultBuilder.Append(",");
                resultBuilder.Append("Connections=[");
                // Each Connection contributes its own ToString output in list order, with a comma
                // after all but the one at Count - 1.
                for (int index = 0; index < this.Connections.Count; index++)
                {
                    resultBuilder.Append(this.Connections[index].ToString());
                    if (index != this.Connections.Count - 1)
                    {
                        resultBuilder.Append(",");
                    }
                }
                resultBuilder.Append("]");
            }
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }
    }
}
