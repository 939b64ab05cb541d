/*
 * Describes one page of device search results, with the nested DeviceResult as the element type of
 * the inherited PageResult. The outer class adds no members of its own, so any paging data comes
 * from the base class.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.Device
{
    public class SearchDevicesResult : PageResult<SearchDevicesResult.DeviceResult>
    {
        
        /// <summary>
        /// One found device: plain settable strings with no JSON attributes, so Json.NET binds them
        /// by property name. ToString prints the type name and then Id, Name and UserId,
        /// comma-separated in that order.
        /// </summary>
        public class DeviceResult
        {

            private string id;
            private string name;
            private string userId;

            public string Id
            {
                get
                {
                    return id;
                }
                set
                {
                    this.id = value;
                }
            }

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
                StringUtil.Append(resultBuilder, "Id", this.Id).Append(",");
                StringUtil.Append(resultBuilder, "Name", this.Name).Append(",");
                StringUtil.Append(resultBuilder, "UserId", this.UserId);
                resultBuilder.Append("]");
                return resultBuilder.ToString();
            }
        }
    }
}
