/*
 * Holds one service instance's tenant, name, type and connection limit as plain get/set properties
 * with no checks, and formats them as text. ToString writes the runtime type's full name, then the
 * four fields in a fixed order through StringUtil.Append, inside square brackets. GetServiceResult
 * calls this ToString for each entry when it prints its Instances list.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.ExtendedReality
{
    /// <summary>
    /// One instance of a service. MaxNumberOfConnections is an int and falls back to 0 when nothing
    /// sets it.
    /// </summary>
    public class Instance
    {
        
        
        private System.Guid tenantId ;
        private string name ;
        private string type ;
        /// <summary>
        /// No range is enforced, so a negative value is stored and printed as given.
        /// </summary>
        private int maxNumberOfConnections ;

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

        public int MaxNumberOfConnections
        {
            get
            {
                return this.maxNumberOfConnections;
            }
            set
            {
                this.maxNumberOfConnections = value;
            }
        }

        public override String ToString()
        {
            StringBuilder resultBuilder = new StringBuilder();
            // GetType() returns the runtime type, so a subclass would print its own full name
            // here.
            resultBuilder.Append(this.GetType().FullName);
            resultBuilder.Append("[");
            // TenantId is a value type and is always printed. An instance whose tenant was never
            // set shows the all-zero Guid.
            StringUtil.Append(resultBuilder, "TenantId", this.TenantId).Append(",");
            StringUtil.Append(resultBuilder, "Name", this.Name).Append(",");
            StringUtil.Append(resultBuilder, "Type", this.Type).Append(",");
            // As the last field it takes no trailing comma, so the closing bracket follows
            // directly.
            StringUtil.Append(resultBuilder, "MaxNumberOfConnections", this.MaxNumberOfConnections);
            resultBuilder.Append("]");
            return resultBuilder.ToString();
        }
    }
}
