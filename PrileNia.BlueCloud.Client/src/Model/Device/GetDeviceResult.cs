/*
 * Holds one device as returned by a lookup: its id, name and owning user id. Each is a plain
 * settable string with no JSON attributes, so Json.NET matches them by property name.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using PrileNia.VRHub.Client.Utilities;

namespace PrileNia.BlueCloud.Client.Model.Device
{
    public class GetDeviceResult
    {
        
        
        private string deviceId ;
        private string name ;
        private string userId ;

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

        public string UserId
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

        /// <summary>
        /// Each StringUtil.Append call except the last is followed by a comma, so the values
        /// DeviceId, Name and UserId come out in that order, comma-separated inside the brackets.
        /// </summary>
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
    }
}
